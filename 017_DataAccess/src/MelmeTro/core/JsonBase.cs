/*
 * Turns JSON parse events into flat output rows. When the current path, with indexes removed,
 * matches the main repeat element, it flushes buffered sub-element values (if streaming) and then
 * either merges every collected sub row into the current row or emits the current row on its own.
 * When the path matches the sub repeat element, it flushes attribute buffers and queues the
 * current sub row for that later merge. State is shared through fields: currentOutput,
 * outputSubItems, outputItems, the in-repeat flags and indexStack. A true result means the key was
 * handled as a repeat boundary.
 */
using System.Collections;


namespace MelmeTro.core
{
	public partial class JsonBase : nsoftware.IPWorks.IEJSONEvents
	{
		// Builds the results in to an output that is a stream of records.
		private bool storeKVP(string key)
		{
			// Outside a repeat element no row state is touched and the key is left unhandled.
			if (!this.inJsonRepeatElement)
			{
				return false;
			}

			// The path without indexes is compared against both the main and the sub repeat paths
			// below.
			object xPath = global::DataAccess.ObjectHelper.ToText<object>(this.jsonXPathSansIndex, 40, '\u001F');
			if (global::DataAccess.SmpSessionTable.KeysEqual<string, string>(xPath as string, this.jsonRepeatElement, 'ȋ', 'ɥ'))
			{
				// This is the main repeat element
				if (this.ႳႨ.IsStreaming)
				{
					core.j2cs.JavaEnumeration keys = (core.j2cs.JavaEnumeration) this.subElementBuffers.Keys();
					while (keys.HasMoreElements())
					{
						string name = (string) keys.NextElement();
						Ⴍ(name, global::DataAccess.ObjectHelper.ToText<object>(this.subElementBuffers.Get(name), 753, 'ˆ'));
					}
					global::DataAccess.ResultSetResponse.ClearTable<System.Collections.Hashtable>(this.subElementBuffers, 'ɕ', 'ȹ');
				}

				// The repeat only closes when the key is non-empty, so an empty key never ends it.
				bool closing = global::DataAccess.StringMatcher3.Matches<string, string>(xPath as string, key, 'Ʌ', 'Ȥ') && !Utilities.IsNullOrEmpty(key);
				if (closing)
				{
					this.inJsonRepeatElement = false;
				}

				if (closing && this.outputSubItems.Size() > 0)
				{
					// Combine each sub row with the current row.
					this.currentOutput.SetSize(this.keyIndex.Size());
					if (this.vj)
					{
						Ⴍ(this.ႳႨ.Prefix, this.ႳႨ.Value);
					}
					for (int e = 0; e < this.outputSubItems.Size(); e++)
					{
						core.j2cs.JavaVector row = new core.j2cs.JavaVector();
						core.j2cs.JavaVector subRow = (core.j2cs.JavaVector) this.outputSubItems.Get(e);
						// Each merged row starts as a copy of the parent's slots, and a sub row
						// wider than the parent extends it.
						row.AddAll(this.currentOutput);
						int subColMax = subRow.Size();
						if (subColMax > this.currentOutput.Size())
						{
							row.SetSize(subColMax);
						}
						for (int i = 0; i < subColMax; i++)
						{
							// Merge rule: an empty slot takes the sub value. When both are set,
							// the slot becomes a list, e.g. parent "a" and sub "b" give ["a","b"].
							if (row.Get(i) == null)
							{
								row.SetElementAt(subRow.Get(i), i);
							}
							else if (subRow.Get(i) != null)
							{
								object existing = row.Get(i);
								if (existing is core.j2cs.JavaVector)
								{
									// The parent's list is copied before appending, because
									// row.AddAll shares the same vector object across every sub
									// row of this parent.
									core.j2cs.JavaVector copy = new core.j2cs.JavaVector();
									copy.AddAll((core.j2cs.JavaVector) existing);
									existing = copy;
									row.SetElementAt(copy, i);
									if (subRow.Get(i) is core.j2cs.JavaVector)
									{
										((core.j2cs.JavaVector) existing).AddAll((core.j2cs.JavaVector) subRow.Get(i));
									}
									else
									{
										ValueResultSet.AddToList<object, System.Collections.ArrayList>((core.j2cs.JavaVector) existing, (string) subRow.Get(i), 172, 157);
									}
								}
								else
								{
									core.j2cs.JavaVector values = new core.j2cs.JavaVector();
									ValueResultSet.AddToList<object, System.Collections.ArrayList>(values, (string) existing, 722, 739);
									if (subRow.Get(i) is core.j2cs.JavaVector)
									{
										values.AddAll((core.j2cs.JavaVector) subRow.Get(i));
									}
									else
									{
										ValueResultSet.AddToList<object, System.Collections.ArrayList>(values, (string) subRow.Get(i), 39, 22);
									}
									row.SetElementAt(values, i);
								}
							}
						}
						ValueResultSet.AddToList<object, System.Collections.ArrayList>(this.outputItems, row, 167, 150);
					}
					// The sub rows have been consumed, so the next repeat starts with none.
					this.outputSubItems = new core.j2cs.JavaVector();
				}
				else
				{
					bool addCurrent;
					// Decides whether the plain current row is emitted when there are no sub rows
					// to merge.
					if (closing && !this.ႰႰ && this.ႰႠ)
					{
						addCurrent = true;
					}
					else if (this.inJsonRepeatElement && !Utilities.IsNullOrEmpty(this.jsonRepeatElementWildCard)
						&& (!global::DataAccess.SmpSessionTable.KeysEqual<string, string>(key, global::DataAccess.StringResolver.DecodeString(5L, null, 994157576, 5), '\u0081', 'ï')
							|| global::DataAccess.SmpSessionTable.KeysEqual<string, string>(global::DataAccess.QueryPreparationStatement.ConcatenateValues<string, string>(this.jsonRepeatElement, nsoftware.IPWorks.ECertMgr.Ⴍ(12, 6, 675263918), 153, 143), this.jsonRepeatElementWildCard, 'Ĵ', 'Ś')))
					{
						// skip this repeat
						addCurrent = false;
					}
					else
					{
						// In the default case a row is emitted only if it collected at least one
						// value.
						addCurrent = this.currentOutput.Size() > 0;
					}

					if (addCurrent)
					{
						this.currentOutput.SetSize(this.keyIndex.Size());
						if (this.vj)
						{
							Ⴍ(this.ႳႨ.Prefix, this.ႳႨ.Value);
						}
						ValueResultSet.AddToList<object, System.Collections.ArrayList>(this.outputItems, this.currentOutput, 50, 3);
					}
				}

				// Per-row state is reset after every main-repeat match, whether or not a row was
				// emitted.
				this.currentOutput = new core.j2cs.JavaVector();
				global::DataAccess.NextMonthRange2.ClearList<System.Collections.ArrayList>(this.indexStack, 'Ε', 996);
				this.inSubOutput = false;
				return true;
			}

			// Keys on any other path are left unhandled.
			if (!global::DataAccess.SmpSessionTable.KeysEqual<string, string>(xPath as string, this.jsonSubRepeatElement, 'Ȗ', 'ɸ'))
			{
				return false;
			}

			// This is a sub repeat element
			if (this.ႳႨ.IsStreaming)
			{
				core.j2cs.JavaEnumeration keys = (core.j2cs.JavaEnumeration) this.attributeBuffers.Keys();
				while (keys.HasMoreElements())
				{
					string name = (string) keys.NextElement();
					Ⴍ(name, global::DataAccess.ObjectHelper.ToText<object>(this.attributeBuffers.Get(name), 45, '\u001A'));
				}
				global::DataAccess.ResultSetResponse.ClearTable<System.Collections.Hashtable>(this.attributeBuffers, 'ȳ', 'ɟ');
			}

			if (global::DataAccess.StringMatcher3.Matches<string, string>(xPath as string, key, 'ϛ', 'κ'))
			{
				// Closing the sub repeat clears its flag and replaces the sub repeat path held in
				// jsonSubRepeatElement.
				this.inJsonSubRepeatElement = false;
				this.jsonSubRepeatElement = global::DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, 'E');
			}

			// While still inside the sub repeat, the sub row is queued even if empty. After it
			// closes, only a non-empty one is queued. Queued rows are merged when the parent
			// closes.
			if (this.inJsonSubRepeatElement || this.currentSubOutput.Size() > 0)
			{
				this.outputSubItems.Add((object) this.currentSubOutput);
				this.currentSubOutput = new core.j2cs.JavaVector();
			}

			this.indexStack.Clear();
			this.inSubOutput = false;
			return true;
		}
	}
}
