/*
 * Empty virtual handlers for the IEXMLEvents callbacks, so a subclass overrides only the events it
 * needs, plus two static string helpers that cast their generic argument to string before
 * lowercasing or encoding it.
 */
using System;
using System.Text;

namespace nsoftware.IPWorks {
public abstract class DefaultEXMLEvents : IEXMLEvents {
  public virtual void FireCharacters(string text) { }

  public virtual void FireComment(string text) { }

  public virtual void FireEndElement(string nameSpace, string element, string QName, bool isEmpty) { }

  public virtual void FireEndPrefixMapping(string prefix) { }

  public virtual void FireError(int errorCode, string description) { }

  public virtual void FireEvalEntity(string entity, string[] value) { }

  public virtual void FireIgnorableWhitespace(string text) { }

  public virtual void FireMeta(string text) { }

  public virtual void FirePI(string text) { }

  public virtual void FireSpecialSection(string sectionId, string text) { }

  public virtual void FireStartElement(string nameSpace, string element, string QName, bool isEmpty) { }

  public virtual void FireStartPrefixMapping(string prefix, string URI) { }

  public virtual void FireXML(string text) { }

  /// <summary>
  /// Protected because the class is abstract and only subclasses create instances.
  /// </summary>
  protected DefaultEXMLEvents() { }

  /// <summary>
  /// The cast throws InvalidCastException unless text is a string; invariant lowercasing turns
  /// "TITLE" into "title" under any culture.
  /// </summary>
  internal static string ToLowerText<T0>(T0 text, short first, short second) where T0 : class {
    return ((string)(object)text).ToLowerInvariant();
  }

  /// <summary>
  /// Byte length follows the encoding: UTF8 turns "é" into two bytes.
  /// </summary>
  internal static byte[] EncodeStringBytes<T0, T1>(T0 encoding, T1 text, int key, char marker) where T0 : System.Text.Encoding where T1 : class {
    return encoding.GetBytes((string)(object)text);
  }
}
}
