/*
 * Wraps a message template with optional format arguments. Numbered and coded factories look the
 * template up in the Messages resources through a static cache and fall back to the caller's text
 * when no resource exists. Formatting is deferred until the implicit conversion to string calls
 * Render.
 */
using System;
using System.Collections.Generic;

namespace TalroRix.Contexer {
  public class LocalizedMessage {
    string message;  //raw message
    readonly object[] messageParams;
    string code;  //message code.

    LocalizedMessage(string rawMessage) {
      this.message = rawMessage;
      messageParams = null;
    }

    LocalizedMessage(string rawMessage, object[] messageParams) {
      this.message = rawMessage;
      this.messageParams = messageParams;
    }

    public string Code {
      get { return code; }
    }

    static Dictionary<string, string> messageCache = new Dictionary<string, string>();

    /// <summary>
    /// With no extra arguments, args is an empty array rather than null, so Render still runs
    /// string.Format on the content.
    /// </summary>
    public static LocalizedMessage CreateMessage(string content, params object[] args) {
      return new LocalizedMessage(content, args);
    }

    public static LocalizedMessage CreateMessage(int no, string content, params object[] args) {
      // For example, no 12 looks up the resource key "M12"; literal backslash-n pairs in a found
      // resource become real newlines.
      string resource = GetMessage("M" + no);
      if (resource == null) return new LocalizedMessage(content, args);
      resource = resource.Replace("\\n", Environment.NewLine);
      return new LocalizedMessage(resource, args);
    }

    static string GetMessage(string name) {
      string m;
      // Only found strings are cached, so a missing key is looked up in the resources again on
      // every call.
      if (!messageCache.TryGetValue(name, out m)) {
        m = Properties.Messages.ResourceManager.GetString(name);
        if (m  != null) messageCache[name] = m;
      }
      return m;
    }

    public static LocalizedMessage CreateSystemMessage(int no, string content, params object[] args) {
      string resource = GetMessage("S" + no);
      if (resource == null) return new LocalizedMessage(content, args);
      resource = resource.Replace("\\n", Environment.NewLine);
      return new LocalizedMessage(resource, args);
    }

    public static LocalizedMessage CreateWithCode(string code, string content, params object[] args) {
      string resource = code == null ? null : GetMessage(code);
      LocalizedMessage localizedMessage;
      // Unlike the numbered factories, no backslash-n replacement is applied here; the code is
      // stored even when no resource matched.
      if (resource == null) localizedMessage = new LocalizedMessage(content, args);
      else localizedMessage = new LocalizedMessage(resource, args);
      localizedMessage.code = code;
      return localizedMessage;
    }

    internal string Render() {
      if (messageParams == null) return message;
      string format = message;
      // Escaping keeps "{place}" as literal text, so "At {place}: {0}" with args "x" renders "At
      // {place}: x".
      if (format.IndexOf("{place}") != -1)
        format = format.Replace("{place}", "{{place}}");
      try {
        return string.Format(format, messageParams);
      }
      catch (FormatException) {
        return message;
      }
    }

    /// <summary>
    /// No parameters are stored, so Render returns the string unchanged and braces are not
    /// interpreted.
    /// </summary>
    public static implicit operator LocalizedMessage(string message) {
      return new LocalizedMessage(message);
    }

    public static implicit operator string(LocalizedMessage localizedMessage) {
      return localizedMessage.Render();
    }
  }
}
