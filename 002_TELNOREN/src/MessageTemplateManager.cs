using System;
using System.Collections.Generic;

/// <summary>
/// Builds inbox messages from the server's JSON: the message's "type" (or "Type") names its class,
/// "OutpostConquered" making an OutpostConqueredMessage; a type with no class of its own becomes a
/// DefaultMessage. The message then reads its fields from the JSON.
/// </summary>
public class MessageTemplateManager
{
	#region Private fields

	private RalveRen _app;
	private Dictionary<string, Type> _classByType = new Dictionary<string, Type>();

	#endregion

	public MessageTemplateManager()
	{
	}

	#region Life cycle

	public void Setup(RalveRen app)
	{
		_app = app;
	}

	public void Teardown()
	{
		_classByType.Clear();
		_app = null;
	}

	#endregion

	public BaseMessage GenereateMessage(Json.Value v)
	{
		string type = v["type"].IsString ? v["type"].AsString : v["Type"].AsString;

		BaseMessage message = (BaseMessage)Activator.CreateInstance(ClassFor(type));
		message.Init(v);
		return message;
	}

	private Type ClassFor(string type)
	{
		if (string.IsNullOrEmpty(type))
		{
			return typeof(DefaultMessage);
		}

		Type cls;
		if (!_classByType.TryGetValue(type, out cls))
		{
			string name = type.EndsWith("Message") ? type : type + "Message";
			cls = typeof(BaseMessage).Assembly.GetType(name);
			if (cls == null || cls.IsAbstract || !typeof(BaseMessage).IsAssignableFrom(cls))
			{
				cls = typeof(DefaultMessage);
			}
			_classByType[type] = cls;
		}
		return cls;
	}
}
