/*
 * Exposes the incoming request to scripts through the default record view's source. A name may
 * carry a tag before a colon. Without a tag it reads the body or a plain value. The qstring or
 * querystring, form and server tags each route to a different source accessor, and auth and other
 * each answer one fixed key. ListAttrs builds tagged names from the source's key arrays, and only
 * transfer can be written.
 */
using System;               // Exception
using System.IO;            // Stream
using System.Collections;   // Queue

namespace App.Messaging
{
	internal sealed class RequestItem : DynamicItem
	{
		public const string RequestName = "_request";
		private IRecordView recordView;
		// Constructors

		public RequestItem()
		{
			recordView = ContextProvider.GetDefaultContext();
			base.ItemName = RequestItem.RequestName;
		}

		public override DataRecord WithFilter(string filter, bool flag)
		{
			// The filter is not kept; the copy is a plain item over a freshly fetched record view.
			return new RequestItem();
		}
		// get a non-array value

		public override string GetAttr(string name, bool flag)
		{
			string tag = "";
			string key = name;
			string value = null;

			// look for a tag...
			int colon = name.IndexOf((char)':');
			if (colon != -1)
			{
				// Only the tag is lowered and the key keeps its case, so Form:Name gives tag form
				// and key Name.
				tag = MirorelHelpers.ToLowerText(StringHelper.Substring(name, 0, colon));
				key = StringHelper.Substring(name, colon + 1);
			}

			if (recordView != null)
			{
				IStringAccessor source = recordView.GetSource();
				if (tag.Equals(""))
				{
					// body is matched against the whole name, ignoring case. A failed read is
					// rethrown as a MirorelException with the original message appended.
					if (MirorelHelpers.EqualsIgnoreCase(name, "body"))
					{
						try
						{
							return source.GetKey();
						}
						catch (System.IO.IOException ex)
						{
							throw new MirorelException("_request.body", "Could not read request body." + MailException.GetMessage(ex));
						}
					}
					value = source.Escape(key);
				}
				else
				{
					if (tag.Equals("qstring") || tag.Equals("querystring"))
					{
						value = source.Encode(key);
					}
					else
					{
						if (tag.Equals("form"))
						{
							// The key is parsed into parts. Scheme names the form field, and when
							// Realm is set, Port is a 1-based index. With index 2, the second
							// value of the field is returned; without an index, the first.
							ConnectionOptions options = MirorelHelpers.ParseMirorelName(key);
							if (options == null)
							{
								return null;
							}
							ObjectList3 formValues = this.GetFormValues(options.Scheme);
							if (formValues == null || formValues.Size() <= 0)
							{
								return null;
							}
							int index = 0;
							if (options.Realm == true)
							{
								index = options.Port - 1;
							}

							// An index out of range, including Port 0, which gives -1, returns
							// null instead of throwing.
							if (index < 0 || index >= formValues.Size())
							{
								return null;
							}
							return StringUtil.ToInvariantString(formValues.Get(index));

						}
						else
						{
							if (tag.Equals("server"))
							{
								value = source.u(key);
							}
							else
							{
								if (tag.Equals("auth"))
								{
									// Under auth and other, only one key each is answered, and any
									// other key leaves the value null.
									if (MirorelHelpers.EqualsIgnoreCase(key, "isauthenticated"))
									{
										value = "" + source.a();
									}

								}
								else
								{
									if (tag.Equals("other"))
									{
										if (MirorelHelpers.EqualsIgnoreCase(key, "applicationpath"))
										{
											value = "" + source.GetRaw();
										}

									}
								}
							}
						}
					}

				}
			}
			
			return value;
		}
		/// <summary>
		/// Names starting with form:, in any case, return every value of the field rather than the
		/// base class's single-value list. For example, three posted values for form:tags give a
		/// list of three.
		/// </summary>
		public override ObjectList3 GetAttrValues(string name, bool flag)
		{
			if (recordView != null && recordView.GetSource() != null && name != null && StringUtil.ToLower(name).StartsWith("form:"))
			{
				return this.GetFormValues(StringHelper.Substring(name, 5));
			}

			return base.GetAttrValues(name, flag);
		}
		public override ObjectList3 ListAttrs(string pattern, bool flag)
		{
			if (pattern == null)
			{
				pattern = "*";
			}
			ObjectList3 names = new ObjectList3();
			string attrName = "";
			// Names are added in a fixed order: qstring, then form, then server, then body. All of
			// them are added only when a record view exists.
			string[] extraNames = new string[] { "body" };
			if (this.recordView != null)
			{
				string[] queryKeys;
				string[] formKeys;
				queryKeys = this.recordView.GetSource().P();
				for (int i = 0; i < queryKeys.Length; i++)
				{
					attrName = "qstring:" + queryKeys[i];
					if (WildcardMatcher.Match(attrName, pattern))
					{
						names.Add(attrName);
					}
				}

				formKeys = this.recordView.GetSource().GetItems();
				for (int i = 0; i < formKeys.Length; i++)
				{
					attrName = "form:" + formKeys[i];
					if (WildcardMatcher.Match(attrName, pattern))
					{
						names.Add(attrName);
					}
				}

				string[] serverKeys = this.recordView.GetSource().GetFields();
				for (int i = 0; i < serverKeys.Length; i++)
				{
					attrName = "server:" + serverKeys[i];
					if (WildcardMatcher.Match(attrName, pattern))
					{
						names.Add(attrName);
					}
				}

				for (int i = 0; i < extraNames.Length; i++)
				{
					string extraName = extraNames[i];
					if (WildcardMatcher.Match(extraName, pattern))
					{
						names.Add(extraName);
					}
				}
			}
			
			return names;
		}
		public override void WriteAttr(string name, string value)
		{
			string key = name;
			int colon = name.IndexOf((char)':');
			if (colon != -1)
			{
				// The tag is discarded, so x:transfer is handled exactly like transfer.
				StringHelper.Substring(name, 0, colon).ToLower();
				key = StringHelper.Substring(name, colon + 1);
			}

			if (key.Equals("transfer"))
			{
				if (this.recordView != null)
				{
					this.recordView.GetSource().SetValue(value);
				}

			}
			else
			{
				throw new MirorelException("mirorel:item", "You cannot set this attribute of the http request.");
			}
		}

		private ObjectList3 GetFormValues(string name)
		{
			// Returns null when there is no source or the name is empty, and also when no field
			// with values matches.
			if (this.recordView == null || this.recordView.GetSource() == null || StringUtil.IsNullOrEmpty(name))
			{
				return null;
			}
			IStringAccessor source = this.recordView.GetSource();
			string[] formKeys = source.GetItems();
			for (int i = 0; i < formKeys.Length; i++)
			{
				// Field names are compared ignoring case. A match without values does not stop the
				// search.
				if (StringUtil.EqualsIgnoreCase(name, formKeys[i]))
				{
					string[] keyValues = source.SplitKeys(formKeys[i]);
					if (keyValues != null && keyValues.Length != 0)
					{
						ObjectList3 values = new ObjectList3();
						for (int j = 0; j < keyValues.Length; j++)
						{
							values.Add(keyValues[j]);
						}
						return values;
					}
				}
			}
			
			return null;
		}
	}
}
