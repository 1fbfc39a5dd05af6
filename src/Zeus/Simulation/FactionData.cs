/*
 * Holds the per-player state of a match for one faction. This covers the live unit lists, the
 * deck, the hand and the next card, wall health, score, and a hero-ability charge meter. The meter
 * is set up by NotifyGameStarted and then filled one point per Tick. TryCastHeroAbility spends it
 * only when it is full and reports the charge to the listener. The constructor also creates two
 * empty navigation maps of the given size for this faction. Cards move in one direction: Deck
 * front → NextCard → Hand. ReturnCardToDeck sends a card back from the hand to the end of the
 * deck.
 */
using log4net;
using Zeus.Messaging;
using Zeus.Simulation.Navigation;
using System;
using System.Collections.Generic;

namespace Zeus.Simulation
{
    public class FactionData
    {
        /// <summary>
        /// Charge progress and the charge needed for a full meter. Both are 0 until
        /// NotifyGameStarted runs, so before that CanCastHeroAbility already returns true.
        /// </summary>
        private int spellCooldownAcc;
        private int spellCooldownTotal;
        private int navMapWidth;
        private int navMapHeight;

        /// <summary>
        /// Health is not set here, so it stays 0 until a caller assigns it.
        /// </summary>
        public FactionData(Faction faction, int navMapWidth, int navMapHeight)
        {
            Troops = new List<SimTroop>();
            Towers = new List<SimTower>();
            Plots = new List<SimPlot>();
            Bases = new List<SimObstacle>();
            ActiveTargetedSpells = new List<ISpell>();
            Hand = new List<CardReference>();
            Deck = new List<CardReference>();
            Faction = faction;
            RandomIndex = 0;
            // NavMap and FlightNavMap are two separate maps of the same width and height, and both
            // start cleared to Empty.
            this.NavMap = new NavigationMap(navMapWidth, navMapHeight, ZeusSimulation.playingFieldSize, NavigationMap.ClearType.Empty);
            this.FlightNavMap = new NavigationMap(navMapWidth, navMapHeight, ZeusSimulation.playingFieldSize, NavigationMap.ClearType.Empty);
            this.navMapWidth = navMapWidth;
            this.navMapHeight = navMapHeight;
            Score = 0;
        }

        public List<SimTroop> Troops { get; private set; }
        public List<SimTower> Towers { get; private set; }
        public List<SimPlot> Plots { get; private set; }
        public List<SimObstacle> Bases { get; private set; }
        public List<ISpell> ActiveTargetedSpells { get; private set; }

        public int Health { get; set; }
        public int TowersDestroyed { get; set; }

        public float CardCurrency { get; set; }
        public List<CardReference> Deck { get; set; }
        public List<CardReference> Hand { get; private set; }
        public Faction Faction { get; private set; }
        /// <summary>
        /// The card that will enter the hand on the next successful draw. It is null until the
        /// first draw.
        /// </summary>
        public CardReference NextCard { get; private set; }

        public int RandomIndex { get; set; }
        public int BaseLineX { get; internal set; }
        public int SpellChargeAccumulated { get { return spellCooldownAcc; } set { spellCooldownAcc = value; } }
        public NavigationMap NavMap { get; private set; }
        public NavigationMap FlightNavMap { get; private set; }
        public int MaxSpellCharge
        {
            get
            {
                return spellCooldownTotal;
            }
        }

        public int Score { get; set; }

        public int HeroSpellId { get; set; }
        public int HeroLevel { get; set; }

        public void ClearHand()
        {
            Hand.Clear();
        }

        public void AddPlot(SimPlot plot)
        {
            Plots.Add(plot);
        }

        /// <summary>
        /// Matches by id rather than by reference and removes only the first match. An id that is
        /// not present leaves the list unchanged.
        /// </summary>
        public void RemoveTroop(SimTroop troop)
        {
            for (int index = 0; index < Troops.Count; index++)
            {
                if (troop.id == Troops[index].id)
                {
                    Troops.RemoveAt(index);
                    break;
                }
            }
        }

        public void ClearPlots()
        {
            Plots.Clear();
        }

        /// <summary>
        /// The draw runs one card behind the deck. With Deck [A, B] and no NextCard, the first call
        /// sets NextCard = A and returns null. The second call adds A to the hand, sets NextCard =
        /// B, and returns A.
        /// </summary>
        public CardReference DrawFromDeck()
        {
            // Move top of deck to the top of the the hand
            if (Deck.Count > 0)
            {
                CardReference card = Deck[0];
                Deck.RemoveAt(0);
                if (NextCard != null)
                {
                    CardReference handCard = NextCard;
                    Hand.Add(handCard);
                    NextCard = card;
                    return handCard;
                }
                else
                {
                    NextCard = card;
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// An id that is not in the hand does nothing. A returned card goes to the end of the deck,
        /// so it is drawn after every card already there.
        /// </summary>
        public void ReturnCardToDeck(int cardId)
        {
            CardReference card = FindCardInHand(cardId);
            if (card != null)
            {
                Hand.Remove(card);
                Deck.Add(card);
            }
        }

        /// <summary>
        /// TowersDestroyed goes up on every call, even when damage is 0 or health is already 0.
        /// </summary>
        public void DamagePlayer(int damage, ICombatEventListener listener)
        {
            TowersDestroyed++;
            int oldHealth = Health;
            // Health is clamped at 0. With Health 3 and damage 5, Health becomes 0, and the event
            // still reports the requested 5 rather than 3.
            Health = Math.Max(0, Health - damage);

            if (listener != null && oldHealth != Health)
            {
                listener.OnFactionWallHealthChanged(damage, Faction, Health);
            }
        }

        /// <summary>
        /// Cost is compared with the fractional currency, so 2.5 currency cannot afford a card that
        /// costs 3.
        /// </summary>
        public bool CanAffordCard(CardData card)
        {
            return card.Cost <= CardCurrency;
        }

        /// <summary>
        /// Adds one charge point per call until the meter reaches MaxSpellCharge, then stops there.
        /// </summary>
        public void Tick(ICombatEventListener listener)
        {
            if (spellCooldownAcc >= spellCooldownTotal)
            {
                return;
            }
            ++spellCooldownAcc;
        }

        /// <summary>
        /// The listener is used without a null check, so callers must always pass one. A failed
        /// attempt reports the current charge. A successful one resets the charge to 0 before
        /// reporting it.
        /// </summary>
        public bool TryCastHeroAbility(ICombatEventListener listener)
        {
            if (spellCooldownAcc < spellCooldownTotal)
            {
                listener.OnInteractiveCardChargeUpdate(spellCooldownAcc, spellCooldownTotal, Faction);
                return false;
            }
            spellCooldownAcc = 0;
            listener.OnInteractiveCardChargeUpdate(spellCooldownAcc, spellCooldownTotal, Faction);
            return true;
        }

        public bool CanCastHeroAbility() { return spellCooldownAcc >= spellCooldownTotal; }

        public void NotifyGameStarted(ICombatEventListener listener, int spellCooldown, int startingPowerPercentage)
        {
            // Integer arithmetic rounds down. A cooldown of 300 at 50% starts at 150, and a
            // cooldown of 7 at 33% starts at 7 * 33 / 100 = 2.
            spellCooldownAcc = spellCooldown * startingPowerPercentage / 100;
            spellCooldownTotal = spellCooldown;
            if (listener != null)
            {
                listener.OnInteractiveCardChargeUpdate(spellCooldownAcc, spellCooldownTotal, Faction);
            }
        }

        /// <summary>
        /// Builds a new list by calling Clone on each element in order. The result depends on how
        /// each element type implements Clone.
        /// </summary>
        private List<T> CloneListArray<T>(List<T> listArray)
            where T : ICloneable
        {
            List<T> clonedList = new List<T>();
            for (int i = 0; i < listArray.Count; ++i)
            {
                T item = listArray[i];
                clonedList.Add((T)item.Clone());
            }

            return clonedList;
        }

        /// <summary>
        /// Returns the first card in the hand with the given id, or null if there is none.
        /// </summary>
        CardReference FindCardInHand(int cardId)
        {
            for (int i = 0; i < Hand.Count; i++)
            {
                if (Hand[i].Id == cardId)
                {
                    return Hand[i];
                }
            }

            return null;
        }

        public bool HandContainsCard(int cardId)
        {
            foreach (CardReference card in Hand)
            {
                if (card.Id == cardId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Compares two arrays of lists position by position, using the single-list overload below.
        /// It writes the counts to the console along the way.
        /// </summary>
        private bool AreEqual<ElementType>(List<ElementType>[] elementListArray1, List<ElementType>[] elementListArray2)
            where ElementType : IEquatable<ElementType>
        {
            Console.WriteLine("Array Count: " + elementListArray1.Length + ", " + elementListArray2.Length);
            if (elementListArray1.Length != elementListArray2.Length)
            {
                return false;
            }

            for (int i = 0; i < elementListArray1.Length; ++i)
            {
                var elementList1 = elementListArray1[i];
                var elementList2 = elementListArray2[i];
                if (!AreEqual(elementList1, elementList2))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Lists are equal only if they have the same length and every pair of elements at the same
        /// index is Equals. Each pair is written to the console before it is compared.
        /// </summary>
        private bool AreEqual<ElementType>(List<ElementType> elementList1, List<ElementType> elementList2)
            where ElementType : IEquatable<ElementType>
        {
            Console.WriteLine("List Count: " + elementList1.Count + ", " + elementList2.Count);
            if (elementList1.Count != elementList2.Count)
            {
                return false;
            }

            for (int i = 0; i < elementList1.Count; ++i)
            {
                var element1 = elementList1[i];
                var element2 = elementList2[i];
                Console.WriteLine("Element" + i + ": " + element1 + ", " + element2);
                if (!element1.Equals(element2))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
