/*
 * Renders one RSS item or channel fragment, or one Atom entry, as XML text from a DataRecord whose
 * attribute names carry prefixes such as rss:, atom: or a custom prefix. Render resets the body
 * buffer and calls WriteBody. WriteBody dispatches each sorted rss: name to WriteRssTag. In Atom
 * mode it first builds atomValues through MapRssToAtom and emits each atom: name through
 * WriteAtomTag. Names with other prefixes become prefixed elements, rows of an HTML description
 * table and namespace declarations, which Render places on the opening entry or item tag. The has*
 * flags set while writing decide which fallback elements WriteBody appends at the end.
 */
using System;

namespace App.Messaging
{
	internal sealed class AtomFeedBuilder
	{
		/// <summary>
		/// Only the namespaces already known, the mode and the source record are taken here;
		/// outputAtom, useDataServices and the other public flags are fields the caller sets before
		/// calling Render.
		/// </summary>
		internal AtomFeedBuilder(PropertyMap xmlns, bool isRSS, DataRecord props)
		{
			this.knownNamespaces = xmlns;
			this.isFeed = isRSS;
			this.properties = props;
			this.atomValues = new DataRecord();
		}

		private void MapRssToAtom()
		{
			// The first pass copies every attribute unchanged, so atom: values already in the
			// record win. The second pass fills only the Atom names that are still missing: if
			// both atom:title and rss:title exist, atom:title is kept because the check below
			// finds it set.
			ObjectList3 names = this.properties.ListAttrs("", false);
			this.atomValues = new DataRecord();
			for (int i = 0; i < names.Size(); i++)
			{
				string name = (string)names.ItemAt(i);
				this.atomValues.SetAttrValues(name, this.properties.GetAttrValues(name, false));
			}
			names = this.properties.ListAttrs("", false);
			for (int j = 0; j < names.Size(); j++)
			{
				// An exception while mapping one attribute is swallowed, so the remaining
				// attributes are still mapped.
				try
				{
					string attrName = (string)names.ItemAt(j);
					ObjectList3 values = this.properties.GetAttrValues(attrName, false);
					// Drops the first four characters, the length of "rss:", whatever the real
					// prefix is; the result is only compared against the RSS names below.
					string rssTag = StringHelper.Substring(attrName, "rss:".Length);
					if (rssTag.Equals("title"))
					{
						if (this.atomValues.GetAttrValues("atom:title", false) == null)
						{
							this.atomValues.SetAttrValues("atom:title", values);
						}
					}
					else if (rssTag.Equals("description"))
					{
						// An RSS description becomes Atom content for an entry but the subtitle
						// for a feed.
						if (!this.isFeed)
						{
							if (this.atomValues.GetAttrValues("atom:content", false) == null)
							{
								this.atomValues.SetAttrValues("atom:content", values);
							}
						}
						else if (this.atomValues.GetAttrValues("atom:subtitle", false) == null)
						{
							this.atomValues.SetAttrValues("atom:subtitle", values);
						}
					}
					else if (rssTag.Equals("guid"))
					{
						if (this.atomValues.GetAttrValues("atom:id", false) == null)
						{
							this.atomValues.SetAttrValues("atom:id", values);
						}
					}
					else if (rssTag.Equals("pubdate"))
					{
						if (this.atomValues.GetAttrValues("atom:updated", false) == null)
						{
							this.atomValues.SetAttrValues("atom:updated", values);
						}
					}
					else if (rssTag.Equals("link") && this.atomValues.GetAttrValues("atom:link@href", false) == null)
					{
						// Each RSS link becomes an alternate link. The enclosures that follow are
						// appended to the same href and rel lists, so the two lists stay
						// index-aligned for WriteLinks.
						for (int k = 0; k < values.Size(); k++)
						{
							string value = (string)values.ItemAt(k);
							this.atomValues.AppendAttr("atom:link@href", value);
							this.atomValues.AppendAttr("atom:link@rel", "alternate");
						}
						values = this.properties.GetAttrValues("rss:enclosure@url", false);
						if (values != null)
						{
							for (int l = 0; l < values.Size(); l++)
							{
								string url = (string)values.ItemAt(l);
								this.atomValues.AppendAttr("atom:link@href", url);
								this.atomValues.AppendAttr("atom:link@rel", "enclosure");
								// GetValueAt counts from 1, hence l + 1. The length is written at
								// the position given by the current href count, so it lines up
								// with the href just appended: one link plus the first enclosure
								// gives a count of 2, which writes atom:link@length#2.
								string length = this.properties.GetValueAt("rss:enclosure@length", l + 1);
								this.atomValues.WriteAttr("atom:link@length#" + this.atomValues.CountAttr("atom:link@href", false), length);
							}
						}
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Appends one table row per value of the column, with the name and the value XML-encoded.
		/// The finished table later becomes an item description, the input of a guid or id hash, or
		/// Atom xhtml content.
		/// </summary>
		private void AddDescriptionRow(string col)
		{
			ObjectList3 values = this.properties.GetAttrValues(col, false);
			for (int i = 0; i < values.Size(); i++)
			{
				string val = (string)values.ItemAt(i);
				this.descriptionTable = this.descriptionTable + "<tr><td>" + MirorelHelpers.XmlEncode(col) + "</td><td>" + MirorelHelpers.XmlEncode(val) + "</td></tr>";
			}
		}

		/// <summary>
		/// Writes one element per category value. The term, scheme and label come from parallel
		/// lists at the same index; the term defaults to "undefined", and a scheme or label is left
		/// out when its list is missing or too short.
		/// </summary>
		private void WriteCategories(string tag)
		{
			string key = "atom:" + tag;
			ObjectList3 values = this.atomValues.GetAttrValues(key, false);
			ObjectList3 terms = this.atomValues.GetAttrValues(key + "@term", false);
			ObjectList3 schemes = this.atomValues.GetAttrValues(key + "@scheme", false);
			ObjectList3 labels = this.atomValues.GetAttrValues(key + "@label", false);
			for (int i = 0; i < values.Size(); i++)
			{
				string term = "undefined";
				string content = MirorelHelpers.XmlEncode((string)values.ItemAt(i));
				if (terms != null && terms.Size() > i && terms.ItemAt(i) != null)
				{
					term = (string)terms.ItemAt(i);
				}
				this.body.Append("<" + tag + " term=\"" + MirorelHelpers.XmlEncode(term) + "\" ");
				if (schemes != null && schemes.Size() > i && schemes.ItemAt(i) != null)
				{
					this.body.Append(" scheme=\"" + MirorelHelpers.XmlEncode((string)schemes.ItemAt(i)) + "\" ");
				}
				if (labels != null && labels.Size() > i && labels.ItemAt(i) != null)
				{
					this.body.Append(" label=\"" + MirorelHelpers.XmlEncode((string)labels.ItemAt(i)) + "\" ");
				}
				this.body.Append(">");
				this.body.Append(content);
				this.body.Append("</" + tag + ">");
			}
		}

		/// <summary>
		/// Dispatches on the Atom tag name and sets hasContent, hasId, hasTitle and hasUpdated so
		/// that WriteBody can skip its fallbacks. id and updated use only the first value.
		/// Companion names such as author_uri or link@rel match no branch and write nothing here,
		/// because the writer of their lead tag emits them.
		/// </summary>
		private void WriteAtomTag(string tag)
		{
			string key = "atom:" + tag;
			ObjectList3 values = this.atomValues.GetAttrValues(key, false);
			if (values == null)
			{
				return;
			}
			string value = (string)values.ItemAt(0);
			if (tag.Equals("content") && !this.isFeed)
			{
				this.WriteTextConstruct("content");
				this.hasContent = true;
				return;
			}
			if (tag.Equals("subtitle") && this.isFeed)
			{
				this.WriteTextConstruct("subtitle");
				this.hasContent = true;
				return;
			}
			if (tag.Equals("id") && !this.isFeed)
			{
				// An entry id without the plain-HTTP scheme prefix gets a fixed base address put
				// in front of it.
				if (!value.StartsWith("http://"))
				{
					value = "http://www.feedhost.example/" + value;
				}
				this.WriteEncodedElement("id", value, null, null);
				this.hasId = true;
				return;
			}
			if (tag.Equals("author_name"))
			{
				this.WritePersons("author");
				return;
			}
			if (tag.Equals("title"))
			{
				this.WriteTextConstruct("title");
				this.hasTitle = true;
				return;
			}
			if (tag.Equals("category"))
			{
				this.WriteCategories("category");
				return;
			}
			if (tag.Equals("contributor_name"))
			{
				this.WritePersons("contributor");
				return;
			}
			if (tag.Equals("link@href"))
			{
				this.WriteLinks("link");
				return;
			}
			if (tag.Equals("updated"))
			{
				this.WriteEncodedElement("updated", value, null, null);
				this.hasUpdated = true;
			}
		}

		/// <summary>
		/// Writes one self-closing link per href. rel, type, hreflang, title and length are read at
		/// the same index from their own lists and left out when absent: with hrefs [a, b] and rels
		/// [alternate], the second link has no rel.
		/// </summary>
		private void WriteLinks(string colPrefix)
		{
			string key = "atom:" + colPrefix;
			ObjectList3 hrefs = this.atomValues.GetAttrValues(key + "@href", false);
			ObjectList3 rels = this.atomValues.GetAttrValues(key + "@rel", false);
			ObjectList3 types = this.atomValues.GetAttrValues(key + "@type", false);
			ObjectList3 langs = this.atomValues.GetAttrValues(key + "@hreflang", false);
			ObjectList3 titles = this.atomValues.GetAttrValues(key + "@title", false);
			ObjectList3 lengths = this.atomValues.GetAttrValues(key + "@length", false);
			for (int i = 0; i < hrefs.Size(); i++)
			{
				this.body.Append("<" + colPrefix + " href=\"" + MirorelHelpers.XmlEncode((string)hrefs.ItemAt(i)) + "\" ");
				if (rels != null && rels.Size() > i && rels.ItemAt(i) != null)
				{
					this.body.Append(" rel=\"" + MirorelHelpers.XmlEncode((string)rels.ItemAt(i)) + "\" ");
				}
				if (types != null && types.Size() > i && types.ItemAt(i) != null)
				{
					this.body.Append(" type=\"" + MirorelHelpers.XmlEncode((string)types.ItemAt(i)) + "\" ");
				}
				if (langs != null && langs.Size() > i && langs.ItemAt(i) != null)
				{
					this.body.Append(" hreflang=\"" + MirorelHelpers.XmlEncode((string)langs.ItemAt(i)) + "\" ");
				}
				if (titles != null && titles.Size() > i && titles.ItemAt(i) != null)
				{
					this.body.Append(" title=\"" + MirorelHelpers.XmlEncode((string)titles.ItemAt(i)) + "\" ");
				}
				if (lengths != null && lengths.Size() > i && lengths.ItemAt(i) != null)
				{
					this.body.Append(" length=\"" + MirorelHelpers.XmlEncode((string)lengths.ItemAt(i)) + "\" ");
				}
				this.body.Append("/>");
			}
		}

		/// <summary>
		/// Writes one person element per name, taking the uri and email at the same index when
		/// those lists are long enough.
		/// </summary>
		private void WritePersons(string tag)
		{
			string key = "atom:" + tag;
			ObjectList3 names = this.atomValues.GetAttrValues(key + "_name", false);
			ObjectList3 uris = this.atomValues.GetAttrValues(key + "_uri", false);
			ObjectList3 emails = this.atomValues.GetAttrValues(key + "_email", false);
			for (int i = 0; i < names.Size(); i++)
			{
				this.body.Append("<" + tag + ">");
				this.body.Append("<name>" + MirorelHelpers.XmlEncode((string)names.ItemAt(i)) + "</name>");
				if (uris != null && uris.Size() > i && uris.ItemAt(i) != null)
				{
					this.body.Append("<uri>" + MirorelHelpers.XmlEncode((string)uris.ItemAt(i)) + "</uri>");
				}
				if (emails != null && emails.Size() > i && emails.ItemAt(i) != null)
				{
					this.body.Append("<email>" + MirorelHelpers.XmlEncode((string)emails.ItemAt(i)) + "</email>");
				}
				this.body.Append("</" + tag + ">");
			}
		}

		private void WriteTextConstruct(string tag)
		{
			string key = "atom:" + tag;
			string content = this.atomValues.GetAttrText(key, false);
			string type = this.atomValues.GetAttrText(key + "@type", false);
			if (type == null)
			{
				type = "html";
			}
			if (!type.Equals("xhtml"))
			{
				content = MirorelHelpers.XmlEncode(content);
			}
			this.body.Append("<" + tag + " type=\"" + MirorelHelpers.XmlEncode(type) + "\">");
			this.body.Append(content);
			this.body.Append("</" + tag + ">");
		}

		private void WriteBody()
		{
			// The names are captured from the original properties, so the rss:, atom: and custom
			// names are walked below whatever MapRssToAtom derives.
			ObjectList3 names = this.properties.ListAttrs(null, false);
			if (this.outputAtom)
			{
				this.MapRssToAtom();
				ObjectList3 atomNames = this.atomValues.ListAttrs("atom:*", false);
				for (int i = 0; i < atomNames.Size(); i++)
				{
					// The tag is the part after "atom:", for example "link@href" or "author_name".
					string tag = ((string)atomNames.Get(i)).Substring("atom:".Length);
					this.WriteAtomTag(tag);
				}
			}
			bool hasCustomAttrs = false;
			if (names != null)
			{
				// Sorting by name makes the element order independent of insertion order.
				names.Sort();
				if (this.useDataServices)
				{
					this.body.Append("<content type=\"application/xml\">\n");
					this.body.Append("\t\t<m:properties>\n");
				}
				for (int j = 0; j < names.Size(); j++)
				{
					string name = (string)names.ItemAt(j);
					int colon = name.IndexOf(':');
					string prefix;
					string localName;
					// Names without a colon are given the prefix x, which matches the declaration
					// in XmlnsMirorelOps.
					if (colon != -1)
					{
						prefix = StringHelper.Substring(name, 0, colon);
						localName = StringHelper.Substring(name, colon + 1);
					}
					else
					{
						prefix = "x";
						localName = name;
					}
					if (prefix != null)
					{
						// rss: attributes are written as RSS elements only in RSS mode; in Atom
						// mode MapRssToAtom has already covered them. atom: names are skipped here
						// because they were written above.
						if (prefix.Equals("rss"))
						{
							if (!this.outputAtom)
							{
								this.WriteRssTag(localName);
							}
						}
						else if (!prefix.Equals("atom"))
						{
							hasCustomAttrs = true;
							string declaration = "";
							if (this.useDataServices)
							{
								declaration = this.namespaceDecl.Build(prefix, "http://schemas.microsoft.com/ado/2007/08/dataservices");
							}
							else
							{
								declaration = this.namespaceDecl.Build(prefix, this.properties.GetAttrDefault(prefix));
							}
							this.AddDescriptionRow(name);
							// A declaration is recorded only when knownNamespaces does not already
							// hold the same text for this prefix; a null declaration falls back to
							// the default namespace for the prefix.
							if (this.knownNamespaces == null || this.knownNamespaces.Get(prefix) == null || !((string)this.knownNamespaces.Get(prefix)).Equals(declaration))
							{
								if (declaration != null)
								{
									this.namespaces.Put(prefix, declaration);
								}
								else
								{
									this.namespaces.Put(prefix, "xmlns:" + prefix + "=\"http://www.feedhost.example/ns?MirorelOps/v2/anonymous/\"");
								}
							}
							// Names containing @ produce no element of their own, though they
							// still add a table row and a namespace.
							if (name.IndexOf('@') == -1)
							{
								ObjectList3 values = this.properties.GetAttrValues(name, false);
								for (int k = 0; k < values.Size(); k++)
								{
									string value = (string)values.ItemAt(k);
									this.WriteEncodedElement(prefix + ":" + localName, value, null, null);
								}
							}
						}
					}
				}
				if (this.useDataServices)
				{
					this.body.Append("\t\t</m:properties>\n");
					this.body.Append("</content>\n");
				}
			}
			// The fallback description applies only to items with no written description and at
			// least one custom attribute. The table is closed and written as CDATA, without
			// encoding.
			if (!this.hasContent && !this.isFeed && hasCustomAttrs && this.addDescription)
			{
				this.descriptionTable += "</table>";
				this.WriteElement("description", this.descriptionTable, true, null, null);
			}
			// The RSS fallback guid is the Base64 SHA-1 hash of the description table text, with
			// isPermaLink="false", so items with the same custom values get the same guid.
			if (!this.hasId && this.addGuid && hasCustomAttrs && !this.outputAtom)
			{
				Sha1Digest3 digest = new Sha1Digest3();
				byte[] hash = digest.ComputeHash(System.Text.Encoding.UTF8.GetBytes(this.descriptionTable));
				string attrName = "isPermaLink";
				string attrValue = "false";
				this.WriteEncodedElement("guid", Convert.ToBase64String(hash), new string[]
				{
					attrName
				}, new string[]
				{
					attrValue
				});
			}
			// Atom fallbacks: without custom attributes the description becomes a fixed generator
			// note. A missing id becomes a hash-based address and a missing updated becomes the
			// current time. The content is an xhtml div that wraps the table, unless data-services
			// mode has already written a content block.
			if (this.outputAtom)
			{
				if (!hasCustomAttrs)
				{
					this.descriptionTable = "ATOM Feed generated by <i>FeedHost - http://www.feedhost.example</i>";
				}
				if (!this.hasId && this.addGuid)
				{
					Sha1Digest3 digest2 = new Sha1Digest3();
					byte[] hash2 = digest2.ComputeHash(System.Text.Encoding.UTF8.GetBytes(this.descriptionTable));
					string encodedHash = Convert.ToBase64String(hash2);
					this.WriteEncodedElement("id", "http://www.feedhost.example/" + encodedHash, null, null);
				}
				if (!this.hasUpdated)
				{
					string timestamp = MirorelHelpers.NowIsoTimestamp();
					this.WriteEncodedElement("updated", timestamp, null, null);
				}
				if (!this.hasContent && !this.useDataServices)
				{
					this.body.Append("<content type='xhtml'>");
					this.body.Append("<div xmlns=\"http://www.w3.org/1999/xhtml\">" + this.descriptionTable + "</div>");
					this.body.Append("</content>");
				}
			}
		}

		/// <summary>
		/// Writes the first value of rss:&lt;tag&gt;. Channel tags, used when isFeed is true, are
		/// renamed to their camel-case RSS names. Item tags set hasTitle, hasContent or hasId.
		/// Anything unmatched falls through to the category and image handling at the end.
		/// </summary>
		private void WriteRssTag(string rssTag)
		{
			string key = "rss:" + rssTag;
			ObjectList3 values = this.properties.GetAttrValues(key, false);
			string value = (string)values.ItemAt(0);
			bool handled = true;
			if (this.isFeed)
			{
				if (rssTag.Equals("title") || rssTag.Equals("link") || rssTag.Equals("generator") || rssTag.Equals("language") || rssTag.Equals("copyright") || rssTag.Equals("ttl"))
				{
					this.WriteEncodedElement(rssTag, value, null, null);
				}
				else if (rssTag.Equals("description"))
				{
					// The description is written as raw CDATA when the record has a
					// _cdata_description attribute, and encoded otherwise.
					bool encode = this.properties.GetAttrValues("_cdata_description", true) == null;
					this.WriteElement("description", value, encode, null, null);
				}
				else if (rssTag.Equals("managingeditor"))
				{
					this.WriteEncodedElement("managingEditor", value, null, null);
				}
				else if (rssTag.Equals("webmaster"))
				{
					this.WriteEncodedElement("webMaster", value, null, null);
				}
				else if (rssTag.Equals("pubdate"))
				{
					this.WriteEncodedElement("pubDate", value, null, null);
				}
				else if (rssTag.Equals("lastbuilddate"))
				{
					this.WriteEncodedElement("lastBuildDate", value, null, null);
				}
				else if (rssTag.Equals("textinput"))
				{
					this.WriteEncodedElement("textInput", value, null, null);
				}
				else if (rssTag.Equals("skiphours"))
				{
					this.WriteEncodedElement("skipHours", value, null, null);
				}
				else if (rssTag.Equals("skipdays"))
				{
					this.WriteEncodedElement("skipDays", value, null, null);
				}
				else if (rssTag.Equals("docs"))
				{
					// The stored value is ignored and a fixed specification address is written
					// instead.
					this.WriteEncodedElement("docs", "http://blogs.law.harvard.edu/tech/rss", null, null);
				}
				else if (rssTag.Equals("cloud@port"))
				{
					// The cloud element is triggered by the port column and carries five
					// attributes; WriteElement leaves out those without text, and the empty value
					// makes the element self-closing.
					string[] cols = new string[]
					{
						"domain",
						"port",
						"path",
						"registerProcedure",
						"protocol"
					};
					string[] vals = new string[]
					{
						this.properties.GetAttrText("rss:cloud@domain", false),
						this.properties.GetAttrText("rss:cloud@port", false),
						this.properties.GetAttrText("rss:cloud@path", false),
						this.properties.GetAttrText("rss:cloud@registerprocedure", false),
						this.properties.GetAttrText("rss:cloud@protocol", false)
					};
					this.WriteEncodedElement("cloud", "", cols, vals);
				}
				else
				{
					handled = false;
				}
			}
			else if (rssTag.Equals("link") || rssTag.Equals("comments") || rssTag.Equals("author"))
			{
				this.WriteEncodedElement(rssTag, value, null, null);
			}
			else if (rssTag.Equals("title"))
			{
				this.WriteEncodedElement(rssTag, value, null, null);
				this.hasTitle = true;
			}
			else if (rssTag.Equals("description"))
			{
				bool encode2 = this.properties.GetAttrValues("_cdata_description", true) == null;
				this.WriteElement("description", value, encode2, null, null);
				this.hasContent = true;
			}
			else if (rssTag.Equals("source"))
			{
				string[] cols2 = new string[]
				{
					"url"
				};
				string[] sourceValues = new string[1];
				sourceValues[0] = this.properties.GetAttrText("rss:source@url", false);
				if (sourceValues[0] != null)
				{
					this.WriteEncodedElement(rssTag, value, cols2, sourceValues);
				}
			}
			else if (rssTag.Equals("enclosure@url"))
			{
				string[] cols3 = new string[]
				{
					"length",
					"type",
					"url"
				};
				string[] enclosureValues = new string[3];
				ObjectList3 lengths = this.properties.GetAttrValues("rss:enclosure@length", false);
				ObjectList3 types = this.properties.GetAttrValues("rss:enclosure@type", false);
				ObjectList3 urls = this.properties.GetAttrValues("rss:enclosure@url", false);
				// Writes one enclosure per value, taking the length, type and url at the same
				// index; attributes that are missing are left out.
				for (int i = 0; i < values.Size(); i++)
				{
					enclosureValues[0] = ((lengths != null && lengths.Size() > i) ? ((string)lengths.ItemAt(i)) : null);
					enclosureValues[1] = ((types != null && types.Size() > i) ? ((string)types.ItemAt(i)) : null);
					enclosureValues[2] = ((urls != null && urls.Size() > i) ? ((string)urls.ItemAt(i)) : null);
					this.WriteEncodedElement("enclosure", "", cols3, enclosureValues);
				}
			}
			else if (rssTag.Equals("guid"))
			{
				string[] cols4 = new string[]
				{
					"isPermaLink"
				};
				string[] guidValues = new string[1];
				guidValues[0] = this.properties.GetAttrText("rss:guid@ispermalink", false);
				// isPermaLink defaults to "false" when the record gives none.
				if (guidValues[0] == null)
				{
					guidValues[0] = "false";
				}
				this.WriteEncodedElement(rssTag, value, cols4, guidValues);
				this.hasId = true;
			}
			else if (rssTag.Equals("pubdate"))
			{
				this.WriteEncodedElement("pubDate", value, null, null);
			}
			else
			{
				handled = false;
			}
			if (!handled)
			{
				// Categories are handled for both feeds and items; each value is paired with the
				// domain at the same index.
				if (rssTag.StartsWith("category"))
				{
					string[] cols5 = new string[]
					{
						"domain"
					};
					string[] categoryValues = new string[1];
					ObjectList3 domains = this.properties.GetAttrValues("rss:category@domain", false);
					for (int j = 0; j < values.Size(); j++)
					{
						string val = (string)values.ItemAt(j);
						categoryValues[0] = ((domains != null && domains.Size() > j) ? ((string)domains.ItemAt(j)) : null);
						this.WriteEncodedElement("category", val, cols5, categoryValues);
					}
					return;
				}
				if (rssTag.StartsWith("image@url"))
				{
					// Writes one image block per url, with the optional children taken from
					// parallel lists at the same index.
					ObjectList3 imageTitles = this.properties.GetAttrValues("rss:image_title", false);
					ObjectList3 imageLinks = this.properties.GetAttrValues("rss:image_link", false);
					ObjectList3 imageWidths = this.properties.GetAttrValues("rss:image_width", false);
					ObjectList3 imageHeights = this.properties.GetAttrValues("rss:image_height", false);
					ObjectList3 imageDescriptions = this.properties.GetAttrValues("rss:image_description", false);
					for (int k = 0; k < values.Size(); k++)
					{
						string url = (string)values.ItemAt(k);
						string title = (imageTitles != null && imageTitles.Size() > k) ? ((string)imageTitles.ItemAt(k)) : null;
						string link = (imageLinks != null && imageLinks.Size() > k) ? ((string)imageLinks.ItemAt(k)) : null;
						string width = (imageWidths != null && imageWidths.Size() > k) ? ((string)imageWidths.ItemAt(k)) : null;
						string height = (imageHeights != null && imageHeights.Size() > k) ? ((string)imageHeights.ItemAt(k)) : null;
						string description = (imageDescriptions != null && imageDescriptions.Size() > k) ? ((string)imageDescriptions.ItemAt(k)) : null;
						this.body.Append("<image>");
						this.WriteEncodedElement("url", url, null, null);
						if (title != null)
						{
							this.WriteEncodedElement("title", title, null, null);
						}
						if (link != null)
						{
							this.WriteEncodedElement("link", link, null, null);
						}
						if (width != null)
						{
							this.WriteEncodedElement("width", width, null, null);
						}
						if (height != null)
						{
							this.WriteEncodedElement("height", height, null, null);
						}
						if (description != null)
						{
							this.WriteEncodedElement("description", description, null, null);
						}
						this.body.Append("</image>");
					}
				}
			}
		}

		/// <summary>
		/// Attributes are added only when they have text, and attrValues must be at least as long
		/// as attrNames. An empty value gives a self-closing element. When formatValue is true the
		/// value is XML-encoded; otherwise it is wrapped raw in CDATA. For example, ("guid", "abc",
		/// true, [isPermaLink], [false]) gives &lt;guid isPermaLink="false"&gt;abc&lt;/guid&gt;
		/// followed by a newline.
		/// </summary>
		private void WriteElement(string tag, string val, bool formatValue, string[] attrNames, string[] attrValues)
		{
			if (formatValue)
			{
				val = MirorelHelpers.XmlEncode(val);
			}
			string element = "<" + tag;
			if (attrNames != null)
			{
				for (int i = 0; i < attrNames.Length; i++)
				{
					if (MirorelHelpers.HasText(attrValues[i]))
					{
						element = string.Concat(new string[]
						{
							element,
							" ",
							attrNames[i],
							"=\"",
							MirorelHelpers.XmlEncode(attrValues[i]),
							"\""
						});
					}
				}
			}
			if (val.Equals(""))
			{
				element += "/>";
			}
			else
			{
				element += ">";
				if (formatValue)
				{
					element += val;
				}
				else
				{
					element = element + "<![CDATA[\n" + val + "\n]]>\n";
				}
				element = element + "</" + tag + ">\n";
			}
			this.body.Append(element);
		}

		private void WriteEncodedElement(string tag, string val, string[] attrNames, string[] attrValues)
		{
			this.WriteElement(tag, val, true, attrNames, attrValues);
		}

		public string Render()
		{
			// The body is written before the opening tag, because writing it fills namespaces,
			// which that tag needs. A feed returns only the body, without an entry or item
			// wrapper.
			this.body = new TextBuilder();
			TextBuilder result = new TextBuilder();
			this.WriteBody();
			if (!this.isFeed)
			{
				if (this.outputAtom)
				{
					result.Append("<entry");
				}
				else
				{
					result.Append("<item");
				}
				IReadable keys = this.namespaces.Keys();
				while (keys.HasValue())
				{
					string declaration = (string)this.namespaces.Get((string)keys.GetValueObject());
					result.Append(" " + declaration);
				}
				// Data-services output can also declare the metadata prefix m and the Atom default
				// namespace.
				if (this.useDataServices && this.includeMetadataNamespace)
				{
					result.Append(" xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata\"");
					result.Append(" xmlns=\"http://www.w3.org/2005/Atom\"");
				}
				result.Append(">\n");
			}
			result.Append(this.body);
			if (!this.isFeed)
			{
				if (this.outputAtom)
				{
					result.Append("</entry>");
				}
				else
				{
					result.Append("</item>");
				}
			}
			return result.ToString();
		}

		/// <summary>
		/// The declaration for prefix x, the prefix that WriteBody gives to names without one.
		/// </summary>
		public const string XmlnsMirorelOps = "xmlns:x=\"http://www.feedhost.example/ns?MirorelOps/v2/anonymous/\"";

		/// <summary>
		/// A working copy of properties plus the Atom names derived from the RSS ones; MapRssToAtom
		/// rebuilds it.
		/// </summary>
		private DataRecord atomValues;

		private DataRecord properties;

		private PropertyMap knownNamespaces;

		/// <summary>
		/// The has* flags are set while the body is written and are read by the fallbacks at the
		/// end of WriteBody.
		/// </summary>
		public bool hasContent;

		public bool hasId;

		public bool hasTitle;

		public bool hasUpdated;

		public bool outputAtom;

		public bool isFeed;

		public bool useDataServices;

		public bool includeMetadataNamespace;

		/// <summary>
		/// An HTML table that starts with a header row and grows by one row per custom value.
		/// </summary>
		private string descriptionTable = "<table><tr><th>Name</th><th>Value</th></tr>";

		public bool addDescription = true;

		public bool addGuid = true;

		/// <summary>
		/// Maps each prefix to its full xmlns declaration text; Render emits the entries on the
		/// entry or item tag.
		/// </summary>
		private PropertyMap namespaces = new PropertyMap();

		private XmlNamespaceDecl namespaceDecl = new XmlNamespaceDecl();

		private TextBuilder body = new TextBuilder();
	}
}
