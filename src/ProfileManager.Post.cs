using System;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// The post box: messages to the profile and the news, kept by inbox group.
/// </summary>
public partial class ProfileManager
{
	private static readonly bool postImportersRegistered = RegisterPostImporters();

	private InboxStore inbox = new InboxStore();

	private static bool RegisterPostImporters()
	{
		JsonMapper.RegisterImporter<string, MetaUTF8String>(text => new MetaUTF8String(text));
		JsonMapper.RegisterImporter<string, MetaMessageType>(name => (MetaMessageType)Enum.Parse(typeof(MetaMessageType), name));
		return true;
	}

	public List<MetaMessage> GetMessages(MetaMessage.InBoxGroup group)
	{
		return inbox.GetMessages((int)group);
	}

	/// <summary>
	/// Brings the messages sent to every profile into this profile's post box.
	/// </summary>
	public void RequestGlobalPost(Action<bool> callback)
	{
		Send("GlobalPost", new JsonData(), null, callback);
	}

	/// <summary>
	/// Replaces the messages held here with the post box's.
	/// </summary>
	public void RequestPostBox(Action<bool> callback)
	{
		Send("PostBox", new JsonData(), reply =>
		{
			inbox = new InboxStore();
			foreach (MetaMessage message in JsonMapper.ToObject<MetaMessage[]>(reply["Messages"].ToJson()))
			{
				inbox.AddMessage(message);
			}
		}, callback);
	}

	/// <summary>
	/// Claims the messages: their rewards are granted, and they leave the post box.
	/// </summary>
	public void RequestActionPost(MetaID[] messageIDs, Action<bool> callback)
	{
		SendForRewards("ActionPost", Args("IDs", IDs(messageIDs)), error =>
		{
			if (!error)
			{
				foreach (MetaID id in messageIDs)
				{
					inbox.RemoveMessage(id);
				}
			}
			if (callback != null)
			{
				callback(error);
			}
		});
	}
}
