/*
 * Forwards each event (characters, prefix mappings, elements, whitespace, comments, processing
 * instructions, special sections, meta and errors) to the handler field, doing nothing while it is
 * null. Only entity evaluation does more than forward: it reads the buffer and writes back into
 * it. The static constructor sets shared static state once for the type.
 */
namespace DataAccess;


internal sealed partial class EntityEncoder : DataSourceSettings
{
	public void HandleCharacters(string a)
	{
		if (handler != null)
		{
			handler.FireCharacters(a);
		}
	}

	public void HandleStartPrefixMapping(string a, string b)
	{
		if (handler != null)
		{
			handler.FireStartPrefixMapping(a, b);
		}
	}

	public void HandleEndPrefixMapping(string a)
	{
		if (handler != null)
		{
			handler.FireEndPrefixMapping(a);
		}
	}

	public void HandleIgnorableWhitespace(string a)
	{
		if (handler != null)
		{
			handler.FireIgnorableWhitespace(a);
		}
	}

	public void HandleEvalEntity(string a, MelmeTro.core.j2cs.ByteBuffer b)
	{
		object obj;
		if (handler != null)
		{
			// The one-element array lets the handler replace the value: whatever is in slot 0
			// after FireEvalEntity returns is written back into the buffer.
			obj = new string[1];
			((string[])obj)[0] = ValueConverter.GetValueOr<object>(b, 535, 'Ƞ');
			string[] array = (string[])obj;
			handler.FireEvalEntity(a, array);
			// Setting the length to zero before appending leaves only the handler's result in the
			// buffer, not the old text followed by it.
			b.SetLength(0);
			b.Append(array[0]);
		}
	}

	public void HandleStartElement(string a, string b, string c, bool d)
	{
		if (handler != null)
		{
			handler.FireStartElement(a, b, c, d);
		}
	}

	public void HandleEndElement(string a, string b, string c, bool d)
	{
		if (handler != null)
		{
			handler.FireEndElement(a, b, c, d);
		}
	}

	public void HandleProcessingInstruction(string a)
	{
		if (handler != null)
		{
			handler.FirePI(a);
		}
	}

	public void HandleComment(string a)
	{
		if (handler != null)
		{
			handler.FireComment(a);
		}
	}

	public void HandleSpecialSection(string a, string b)
	{
		if (handler != null)
		{
			handler.FireSpecialSection(a, b);
		}
	}

	public void HandleMeta(string a)
	{
		if (handler != null)
		{
			handler.FireMeta(a);
		}
	}

	/// <summary>
	/// This overrides the base class hook, so reported errors go to the handler when one is set.
	/// </summary>
	public override void OnErrorReported(int a, string b)
	{
		if (handler != null)
		{
			handler.FireError(a, b);
		}
	}

	static EntityEncoder()
	{
		// Runs once, before the type is first used. The resolver is registered first, then the
		// flags are set and defaultStatus is built.
		QueryNormalizer2.RegisterResourceResolver();
		isInitialized = true;
		isLoaded = false;
		defaultStatus = new PatternMatcher2(MelmeTro.core.MIMEPart.DecodeString(null, 0, '{', 278925573));
	}
}
