/// <summary>
/// Kinds of post box message, read from the server's JSON by member name.
/// </summary>
public enum MetaMessageType
{
	MsgTypeCartelInvite,
	MsgTypeCartelJoinAccept,
	MsgTypeCartelJoinDeny,
	MsgTypePrivateChatInvite,
	MsgTypeRequestedCard,
	MsgTypeAdvertCard,
	MsgTypeNewCard,
	MsgTypeNewText,
	MsgTypeRBaseTakeOver,
	MsgTypeLostRBase,
}
