using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Server = MetaServer.Server;

namespace Zeus.Tests.Meta
{
	[Collection("Engine")]
	public class UserApiTests : IDisposable
	{
		readonly Server server = Server.Start(0);

		public void Dispose()
		{
			server.Stop();
		}

		[Fact]
		public void APIConnectorCreatesFetchesUpdatesTheDeckAndUpgradesACardOfAUser()
		{
			EngineLoop.Reset();
			Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "meta-user-api-tests-" + Guid.NewGuid().ToString("N"));
			var api = new APIConnector { serverURL = server.Url };
			api.Setup();
			WyrmTale.JSON player = null;
			Exception failure = null;
			Func<WyrmTale.JSON> next = () =>
			{
				Assert.True(EngineLoop.RunUntil(() => player != null || failure != null, 2000));
				Assert.Null(failure);
				WyrmTale.JSON result = player;
				player = null;
				return result;
			};

			string secret = null;
			api.CreateUser((p, s) => { player = p; secret = s; }, e => failure = e);
			string userid = next().ToString("userid");
			Assert.False(string.IsNullOrEmpty(secret));
			api.SetUser(userid, secret);

			api.FetchUser(p => player = p, e => failure = e);
			WyrmTale.JSON fetched = next();
			Assert.Equal(500, fetched.ToInt("gold"));
			int[] deck = fetched.ToArray<int>("deck");
			int[] library = fetched.ToArray<int>("library");
			Assert.Equal(8, deck.Length);

			api.UpdateDeck(deck.Skip(1).ToArray(), library.Concat(deck.Take(1)).ToArray(), p => player = p, e => failure = e);
			Assert.Equal(deck.Skip(1), next().ToArray<int>("deck"));

			api.UpgradeCard(1, p => player = p, e => failure = e);
			WyrmTale.JSON upgraded = next();
			Assert.Equal(450, upgraded.ToInt("gold"));
			Assert.Equal(1, server.FindAccount(userid).Cards.Count(c => c.FID == "creepKnight_1"));

			api.SetUser(userid, "wrong");
			api.FetchUser(p => player = p, e => failure = e);
			Assert.True(EngineLoop.RunUntil(() => failure != null, 2000));
			Assert.Contains("signature", failure.Message);
		}
	}
}
