/*
 * Gives each test its own server, its own run folder and a logged-in player, and builds menu
 * components whose serialized references are already filled. The constructor clears engine state
 * before a test and Dispose stops that test's server. LogIn must run before Account, which looks
 * up the player by the UID the client holds. Build fills each missing reference with a blank child
 * before Awake runs, going up to two levels into the game's own components.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Server = MetaServer.Server;

namespace Zeus.Tests.Menus
{
	/// <summary>
	/// The MetaServer stand-in on this machine, a logged-in player, and menu objects built the way
	/// their prefabs hold them.
	/// </summary>
	public abstract class MenuHarness : IDisposable
	{
		/// <summary>
		/// Started per test instance and stopped in Dispose, so tests never share server state.
		/// </summary>
		protected readonly Server server = Server.Start(0);

		protected MenuHarness()
		{
			EngineLoop.Reset();
			// A fresh folder per instance keeps files saved by one test from being read by the
			// next.
			Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "menus-tests-" + Guid.NewGuid().ToString("N"));
		}

		public void Dispose()
		{
			server.Stop();
		}

		protected ProfileManager LogIn()
		{
			var eps = new GameObject("EPS");
			eps.AddComponent<EPSNotificationManager>();
			eps.AddComponent<EPSUnitySocialHelper>();
			MonoSingletonAuto<ServerDataManager>.Instance.serverURL = server.Url;
			ProfileManager profileManager = MonoSingletonAuto<ProfileManager>.Instance;
			profileManager.SetBootFileGroups(new List<string> { "Boot1" });
			profileManager.StartCoroutine(profileManager.WaitForInit());
			// Login runs inside engine frames; the test fails if the status does not reach Ended
			// within the 5000 budget.
			Assert.True(EngineLoop.RunUntil(() => profileManager.logInStatus == ProfileManager.LogInStatus.Ended, 5000));
			return profileManager;
		}

		protected MetaServer.Account Account()
		{
			return server.FindAccount((string)MonoSingletonAuto<ProfileManager>.Instance.GetUID());
		}

		/// <summary>
		/// Runs the frames until the metagame requests in flight have their answers.
		/// </summary>
		protected static void AwaitRequests()
		{
			Assert.True(EngineLoop.RunUntil(() => MonoSingletonAuto<ServerDataManager>.Instance.RequestsInQueue() == 0, 2000));
		}

		/// <summary>
		/// A component on a new object whose serialized object and component references (but the
		/// skipped ones) are each a blank child, as a prefab would hold them; Awake runs once they are set.
		/// </summary>
		internal static T Build<T>(params string[] skip) where T : Component
		{
			var go = new GameObject(typeof(T).Name);
			// The object stays inactive while its fields are wired, so Awake waits until
			// activation and sees the filled references.
			go.SetActive(false);
			T component = go.AddComponent<T>();
			Wire(component, skip, 0);
			go.SetActive(true);
			return component;
		}

		static void Wire(Component component, string[] skip, int depth)
		{
			// Walks up the class chain so inherited serialized fields are wired too; DeclaredOnly
			// keeps each field from being visited twice.
			for (Type t = component.GetType(); t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), false);
					// Follows Unity's serialization rules and leaves any field that already holds
					// a value alone; skipped names apply at every depth.
					if (!serialized || skip.Contains(f.Name) || f.IsDefined(typeof(NonSerializedAttribute), false) || f.GetValue(component) != null)
					{
						continue;
					}
					bool isObject = f.FieldType == typeof(GameObject);
					// Arrays and abstract component types get nothing, as no single child can fill
					// them.
					if (!isObject && (!typeof(Component).IsAssignableFrom(f.FieldType) || f.FieldType.IsAbstract))
					{
						continue;
					}
					var child = new GameObject(f.Name);
					child.transform.SetParent(component.transform, false);
					// A Transform can't be added as a component, so the child's own transform is
					// used; other types go through AddComponent<T> by reflection.
					object value = isObject ? child : f.FieldType == typeof(Transform) ? child.transform : typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(f.FieldType).Invoke(child, null);
					f.SetValue(component, value);
					// Depth 0 wires its children at depth 1, and those wire theirs at depth 2,
					// which stop. Children sit under the inactive root, so their Awake also waits.
					if (value is MonoBehaviour && f.FieldType.Assembly == typeof(ProfileManager).Assembly && depth < 2)
					{
						Wire((Component)value, skip, depth + 1);
					}
				}
			}
		}

		protected static void Set(object target, string field, object value)
		{
			// The field must be declared on the runtime type, or be public if inherited, to be
			// found with these flags.
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
		}

		protected static object Get(object target, string field)
		{
			return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
		}
	}
}
