/*
 * Turns server messages that reach the server manager's default handler into localized popups.
 * Setup registers this handler as that default. Each message's title, text and link are stored and
 * logged until QueueMessagePopups queues one deduplicated important popup per stored message and
 * then empties the list.
 */
using System.Collections.Generic;

public class GenericMessage
{
  public string                 id;
  public string                 title;
  public string                 message;
  public string                 link;

  /// <summary>
  /// Reads Title, Message and Link from the message's extra JSON; the title and message are later
  /// passed to the localization manager.
  /// </summary>
  public void Load(string messageId, Json.Value extraData)
  {
    id      = messageId;
    title   = extraData["Title"].AsString;
    message = extraData["Message"].AsString;
    link    = extraData["Link"].AsString;
  }
}

public class GenericServerMessageHandler
{
  List<GenericMessage>  _messages;

  public void Setup(ServerMessageManager serverMan)
  {
    _messages = new List<GenericMessage>();

    serverMan.RegisterDefault(OnGenericMessage);
  }

  public void Teardown(ServerMessageManager serverMan)
  {
    _messages.Clear();
    serverMan.UnregisterDefault();
  }

  public void OnGenericMessage(ServerMessage message)
  {
    GenericMessage genericMessage = new GenericMessage();
    genericMessage.Load(message.id, message.extraData);

    _messages.Add(genericMessage);
    LoggingManager.Log("Generic Message Title: " + genericMessage.title + " message: " + genericMessage.message + " link: " + genericMessage.link);
  }

  public void QueueMessagePopups(LocalizationManager locManager)
  {
    for (int i = 0; i < _messages.Count; i++)
    {
      GenericMessage message = _messages[i];
      string title = locManager.T(message.title);
      string body  = locManager.T(message.message);
      // The continue-button text comes from the fixed key tf_continue.
      string okStr = locManager.T("tf_continue");

      Helpers.QueueImportantPopup(title, body, okStr, null, dedupe:true);
    }

    _messages.Clear();
  }
}
