/*
 * Exposes application settings as a DataRecord whose attributes map to settings: names, backed by
 * the appSettings operation and a static cache keyed by port. Reads call LoadSettings, which runs
 * GET when the port has no cache entry and GETIFNEW otherwise, passing this object so that Handle
 * can store the returned record; the read then views that cached record. Writes send SET or DELETE
 * and remove the port's cache entry, so the next read does a full GET. Cache access goes through
 * SyncRoot.
 */
using System;

namespace App.Messaging
{
	internal sealed class SettingsProvider : DynamicItem, IEventTarget
	{
		public SettingsProvider(RequestContext c)
		{
			this.context = c;
			this.ItemName = SettingsProvider.SettingsKey;
		}

		public override DataRecord WithFilter(string dummy, bool dummy2)
		{
			return new SettingsProvider(this.context);
		}

		public override string GetAttr(string attr, bool asIs)
		{
			// "color#3" reads row 3 of color; no suffix, or a suffix that does not parse, gives
			// row 1.
			int row = 1;
			if (!StringUtil.IsNullOrEmpty(attr))
			{
				string[] parts = StringUtil.Split(attr, true, '#');
				attr = parts[0];
				if (parts.Length > 1)
				{
					try
					{
						row = StringUtil.ToInt(parts[1], 1);
					}
					catch (Exception)
					{
					}
				}
			}
			return this.GetAttrAt(attr, asIs, row);
		}

		public override string GetAttrAt(string attr, bool asIs, int row)
		{
			return SettingsProvider.LoadSettings(this.context, this).GetValueAt("settings:" + attr, row);
		}

		public override ObjectList3 GetAttrValues(string attr, bool asIs)
		{
			try
			{
				return SettingsProvider.LoadSettings(this.context, this).GetAttrValues("settings:" + attr, asIs);
			}
			catch (MirorelException)
			{
				return null;
			}
		}

		public override void WriteAttr(string attr, string val)
		{
			DataRecord request = this.context.CreateItem();
			request.WriteAttr("action", "SET");
			request.WriteAttr("settings:" + attr, val);
			lock (SettingsProvider.SyncRoot)
			{
				SettingsProvider.RunOperation(this.context, "appSettings", request, this);
				SettingsProvider.Invalidate(SettingsProvider.GetPortId(this.context));
			}
		}

		public override ObjectList3 ListAttrs(string col, bool asIs)
		{
			ObjectList3 result = new ObjectList3();
			if (StringUtil.IsNullOrEmpty(col))
			{
				// An empty pattern becomes "*", which lists all settings.
				col = "*";
			}
			try
			{
				foreach (object attrName in SettingsProvider.LoadSettings(this.context, this).FindAttrs("settings:" + col))
				{
					// Removes "settings:", the prefix length plus one for the colon, so
					// "settings:theme" is listed as "theme".
					result.Add(((string)attrName).Substring(SettingsProvider.SettingsPrefix.Length + 1));
				}
			}
			catch (Exception e)
			{
				((LogService)this.context.GetService("log.service")).LogException(e);
			}
			return result;
		}

		public override void ClearAttr(string attr)
		{
			// Names containing a colon are rejected, so only one plain setting name is deleted per
			// call.
			if (attr.IndexOf(':') > -1)
			{
				throw new MirorelException("clearAttr", "The Settings item only supports delete one attribute at one time.");
			}
			DataRecord request = this.context.CreateItem();
			request.WriteAttr("action", "DELETE");
			request.WriteAttr("settings:" + attr, "");
			lock (SettingsProvider.SyncRoot)
			{
				SettingsProvider.RunOperation(this.context, "appSettings", request, this);
				SettingsProvider.Invalidate(SettingsProvider.GetPortId(this.context));
			}
		}

		public override void CopyFrom(DataRecord pa, bool onlyDiffs)
		{
			DataRecord request = this.context.CreateItem();
			request.WriteAttr("action", "SET");
			// Every value of every attribute of pa goes into one SET request, so one operation
			// call applies them all.
			foreach (object current in pa.FindAttrs("*"))
			{
				string name = current.ToString();
				int count = pa.GetValueCount(name);
				for (int i = 0; i < count; i++)
				{
					string value = pa.GetValueAt(current.ToString(), i + 1);
					request.WriteAttr("settings:" + name + "#", value);
				}
			}
			lock (SettingsProvider.SyncRoot)
			{
				SettingsProvider.RunOperation(this.context, "appSettings", request, this);
				SettingsProvider.Invalidate(SettingsProvider.GetPortId(this.context));
			}
		}

		public override int CountAttr(string col, bool asIs)
		{
			return SettingsProvider.LoadSettings(this.context, this).GetValueCount("settings:" + col);
		}

		/// <summary>
		/// Called back by the appSettings operation. The data is copied into a new item before it
		/// is cached under the port of the calling context, so the cache does not keep pa itself.
		/// </summary>
		public void Handle(RequestContext c, DataRecord pa)
		{
			lock (SettingsProvider.SyncRoot)
			{
				DataRecord settings = this.context.CreateItem();
				settings.CopyFrom(pa, false);
				SettingsProvider.Cache.Put(SettingsProvider.GetPortId(c), settings);
			}
		}

		private static DataRecord LoadSettings(RequestContext c, IEventTarget caller)
		{
			lock (SettingsProvider.SyncRoot)
			{
				DataRecord request = c.CreateItem();
				request.WriteAttr("action", (SettingsProvider.GetCached(SettingsProvider.GetPortId(c)) == null) ? "GET" : "GETIFNEW");
				SettingsProvider.RunOperation(c, "appSettings", request, caller);
			}
			return DataRecord.CreateView(SettingsProvider.GetCached(SettingsProvider.GetPortId(c)), false);
		}

		private static void RunOperation(RequestContext w, string operation, DataRecord call, IEventTarget caller)
		{
			w.Run(operation, call, caller, w.CreateItem(), null);
		}

		private static string GetPortId(RequestContext conn)
		{
			// Connections without a port id share the ":GLOBAL:" cache entry.
			return StringUtil.ValueOrDefault(conn.GetConnection().GetConnectionProperty("connect:portid"), ":GLOBAL:");
		}

		private static void Invalidate(string port)
		{
			lock (SettingsProvider.SyncRoot)
			{
				SettingsProvider.Cache.Remove(port);
			}
		}

		private static DataRecord GetCached(string port)
		{
			if (!SettingsProvider.Cache.ContainsKey(port))
			{
				return null;
			}
			return SettingsProvider.Cache.Get(port);
		}

		public const string SettingsKey = "_settings";

		private const string SettingsOperation = "appSettings";

		private const string SettingsPrefix = "settings";

		private static object SyncRoot = new object();

		private static KeyValueMap<string, DataRecord> Cache = new KeyValueMap<string, DataRecord>();

		private RequestContext context;
	}
}
