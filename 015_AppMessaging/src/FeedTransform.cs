/*
 * Runs a record store and collects the records handed to it into a list, and can then drop
 * repeated feed entries. ExecuteWith pushes a fresh output record, the input and, unless skipScope
 * is set, a new scope onto the request context, then registers this object as the event target
 * during the store call. Handle appends a copy of each record passed to it. Afterwards the input
 * record is placed at index 0, and in dedupe mode the later entries are filtered by guid and, when
 * matchLinks is set, by link.
 */
using System;

namespace App.Messaging {
	internal sealed class FeedTransform : IEventTarget {
		public string FeedName;
		public string FeedUrl;
		public bool matchLinks;
		public DataRecord DefaultItem;
		private IRecordStore store;
		public int position;
		public bool skipScope;
		/// <summary>
		/// ExecuteWith runs the store for modes 0, 1 and 3 and skips it for mode 2; only mode 0
		/// also filters duplicates.
		/// </summary>
		public static int ModeSingle = 1;
		public static int ModeExecute = 1;
		public static int ModeNone = 2;
		public static int ModeAll = 3;
		public static int ModeDedupe = 0;
		public static int DefaultMode = 0;
		private string sourceName = "";
		public int operationMode = DefaultMode;
		/// <summary>
		/// After ExecuteWith, index 0 holds the input record and later indexes hold the collected
		/// records.
		/// </summary>
		private ObjectList3 items = new ObjectList3();
		public int activeMode = ModeExecute;
		/// <summary>
		/// Receives the unfiltered list during a dedupe pass.
		/// </summary>
		private ObjectList3 previous = new ObjectList3();
		public FeedTransform(string path, string name) {
			this.sourceName = name;
			store = MirorelHelpers.OpenSource(path, name);
		}
		public FeedTransform(RequestContext context, string path, string name) {
			this.sourceName = name;
			store = MirorelHelpers.ResolveSource(context, path, name);
		}
		/// <summary>
		/// Query-backed source; sourceName keeps its empty initial value here.
		/// </summary>
		public FeedTransform(RequestContext context, string path, CachedQuery query) {
			store = new OperationRunner(query);
		}
		/// <summary>
		/// Guids decide whenever both records have one, even if their links differ. Otherwise the
		/// records match only when compareLinks is set and both links are present and equal, so two
		/// records with neither guid nor link never match.
		/// </summary>
		private bool IsSameEntry(DataRecord left, DataRecord right, bool compareLinks) {
			string leftGuid = left.FindValue("rss:guid", false);
			string rightGuid = right.FindValue("rss:guid", false);
			string leftLink = left.FindValue("rss:link", false);
			string rightLink = right.FindValue("rss:link", false);
			if (leftGuid != null && rightGuid != null) {
				return leftGuid.Equals(rightGuid);
			}
			
			return (leftLink != null && rightLink != null) & compareLinks && leftLink.Equals(rightLink);
		}
		/// <summary>
		/// Event callback during the store call: each record received is copied with
		/// DataRecord.Copy and appended to items in arrival order.
		/// </summary>
		public void Handle(RequestContext context, DataRecord record) {
			DataRecord copy = DataRecord.Copy(record, false);
			items.Append(copy);
		}
		public ObjectList3 GetItems() {
			return items;
		}
		public void Execute(RequestContext context) {
			DataRecord item = new DataRecord();
			// With an input given by the caller (skipScope), that input shows through the new item.
			if (skipScope) {
				item.LinkTo(context.PeekInput());
			}
			ExecuteWith(context, item);
		}
		public void ExecuteWith(RequestContext context, DataRecord input) {
			ObjectList3 seen;
			// Mode 2 skips the store entirely and leaves items as they were.
			if (activeMode == ModeDedupe || activeMode == ModeExecute || activeMode == ModeAll) {
				DataRecord output = new DataRecord();
				context.PushCurrent(output);
				context.PushInput(input);
				// The finally block pops input, current item, target and, unless skipScope, scope,
				// even when the store call throws.
				try {
					if (!skipScope) {
						context.PushScope(new DataRecord());
					}
					
					context.PushTarget((IEventTarget)this);
					store.SetActive(context, false);
					// In mode 3 an empty result stays empty; in every other case the input goes in
					// front of the collected records.
					if (activeMode != ModeAll || items.Size() > 0) {
						items.InsertAt(input, 0);
					}
				}  finally {
					context.PopInput();
					context.PopCurrent();
					context.PopTarget();
					if (!skipScope) {
						context.PopScope();
					}
					
				}
				
			}
			
			seen = null;
			// items is rebuilt as the input followed by the kept entries. seen starts with a
			// marker at index 0 and then gets one key record per kept entry: its guid, plus its
			// link when matchLinks is set.
			if (activeMode == ModeDedupe) {
				previous = items;
				items = new ObjectList3();
				seen = items;
				items = new ObjectList3();
				items.InsertAt(previous.Get(0), 0);
				DataRecord marker = new DataRecord();
				marker.SetValueStrict("rss:treatas", "");
				if (seen.Size() > 0) {
					seen.Remove((object)0);
				}
				
				seen.InsertAt(marker, 0);
				for (int p = 1; p < previous.Size(); p++) {
					DataRecord entry = (DataRecord)previous.Get(p);
					bool duplicate = false;
					// Scans keys from index p upward, then from p-1 back down to 1; the marker at
					// index 0 is never compared. Example: for previous [input, A(guid g), B(guid
					// g)], A is kept and its key lands at seen[1]. For B (p=2) the upward scan
					// finds nothing and the downward scan hits seen[1], so B is dropped.
					for (int v = p; v < seen.Size(); v++) {
						if (IsSameEntry(entry, (DataRecord)seen.Get(v), matchLinks)) {
							duplicate = true;
							break;
						}
						
					}
					
					if (!duplicate) {
						for (int x = (p - 1); x >= 1 && x < seen.Size(); x--) {
							if (IsSameEntry(entry, (DataRecord)seen.Get(x), matchLinks)) {
								duplicate = true;
								break;
							}
							
						}
						
					}
					
					if (!duplicate) {
						items.Add(entry);
						DataRecord key = new DataRecord();
						bool hasKey = false;
						// An entry with neither a guid nor, under matchLinks, a link is kept but
						// adds no key, so it can never cause a later entry to be dropped.
						if (entry.Lookup("rss:guid") != null) {
							key.SetValue("rss:guid", entry.Lookup("rss:guid"));
							hasKey = true;
						}
						
						if (entry.Lookup("rss:link") != null && matchLinks) {
							key.SetValue("rss:link", entry.Lookup("rss:link"));
							hasKey = true;
						}
						
						if (hasKey) {
							seen.Add(key);
						}
						
					}
					
				}
				
			}
			
		}
		/// <summary>
		/// Returns null instead of throwing for any index Get rejects.
		/// </summary>
		public DataRecord GetItemAt(int index) {
			try {
				return (DataRecord)items.Get(index);
			} catch (System.Exception) {
				return null;
			}
			
		}
		public int GetCount() {
			return items.Size();
		}
	}
}
