using JetBrains.Annotations;
using log4net;
using TMPro;
using UnityEngine;


namespace Zeus.Localisation
{
    /// <summary>
    /// A simple wrapper around a mesh text which adds support for
    /// translations based on a localisation key
    /// </summary>
    public class LocalisedTextMeshPro : TextMeshProUGUI
    {
        /// <summary>
        /// Logger category is LocalisedText, so both components share one logging channel.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(LocalisedText));

        /// <summary>
        /// The localisation key
        /// </summary>
        public string LocalisedKey;

        /// <summary>
        /// If set to true, the text is not localised in Start and must be localised manually through Localise.
        /// We do this in the case of the leaderboard names which are staggered in over time.
        /// </summary>
        public bool Dynamic;

        /// <summary>
        /// Runs per default
        /// </summary>
        protected override void Start()
        {
            base.Start();

            // An empty key is an error that is logged; the text is left as authored.
            if (!string.IsNullOrEmpty(this.LocalisedKey))
            {
                logger.DebugFormat("Discovered Text Component with Localisation Key: {0}", this.LocalisedKey);
                // Dynamic labels keep their authored text until Localise is called with format
                // arguments.
                if(!this.Dynamic)
                {
                    this.text = LocalisationManager.Instance.LookupString(this.LocalisedKey);
                }
                else
                {
                    logger.Info("Skipping localisation as property is considered dynamic, should be manually triggered with properties instead.");
                }
            }
            else if (logger.IsErrorEnabled)
            {
                GameObject gameObject = this.gameObject;

                string objectName = gameObject.name;

                // Same upward walk as LocalisedText; it throws if no ancestor is named "UI Root".
                while (gameObject.name != "UI Root")
                {
                    gameObject = gameObject.transform.parent.gameObject;

                    objectName = gameObject.name + "/" + objectName;
                }

                logger.Error(new UnityObjectPair(string.Format("No localisation key found on Text Component on '{0}'", objectName), this.gameObject));
            }
        }
        
        protected override void Awake()
        {
            base.Awake();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Should be called manually after manipulating the properties field to regenerate text
        /// </summary>
        /// <param name="properties"></param>
        public void Localise(params object[] properties)
        {
            // Without a key nothing is looked up and the current text stays.
            if(string.IsNullOrEmpty(this.LocalisedKey))
            {
                logger.Error("Attempted to Localise component with no key");
                return;
            }

            // Arguments fill the placeholders of the looked-up string; on a format mismatch the
            // key itself is shown.
            this.text = LocalisationManager.Instance.LookupString(this.LocalisedKey, properties);
        }
    }
}
