namespace DataAccess {
	#region Structs & Classes
	#region (internal) class ProfileSettings
	/// <summary>
	/// Attribute record of a remote file. The constructor reads it and ReadFields writes it, in the
	/// layout of the given protocol version. Fields whose flag bit is clear keep their defaults.
	/// </summary>
	internal sealed class ProfileSettings {
		#region Class Data
		public static uint FlagMask;
		public static long Scale;
		#endregion

		#region Object Data

		internal int Flags = 0;
		internal int Mode = 1;
		internal bool IsFlagged = false;
		internal long Offset = 0;
		internal long Limit = 0;
		internal string Name = ResponseParser.DecodeStringAlternate(0, 333513042, '&');
		internal string Alias = ResponseParser.DecodeStringAlternate(5, 333513047, '©');
		internal int Size = 0;
		internal long Timeout = 0;
		internal int Retries = 0;
		internal long Interval = 0;
		internal int Depth = 0;
		internal long Delay = 0;
		internal int Level = 0;
		internal string Path = ResponseParser.DecodeStringAlternate(8, 333513050, '\u009B');
		internal int Width = 0;
		internal int Height = 0;
		internal int Priority = 0;
		internal string Label = ResponseParser.DecodeStringAlternate(7, 333513045, 'ª');
		internal int Slot = 0;
		internal string Title = ResponseParser.DecodeStringAlternate(0, 333513042, 'Á');
		#endregion
		#region Constructors

		internal ProfileSettings()

		{
		}

		/// <summary>
		/// The fields are read in a fixed order, and each one is present only when its Flags bit is
		/// set and the version allows it. Any change in order must be mirrored in ReadFields, or
		/// every later field on the wire shifts.
		/// </summary>
		internal ProfileSettings(ByteBuffer3 buffer, int version) {
			Flags = 0;
			Mode = 1;
			IsFlagged = false;
			Offset = 0;
			Limit = 0;
			Name = ResponseParser.DecodeStringAlternate(8, 333513050, '§');
			Alias = ResponseParser.DecodeStringAlternate(2, 333513040, '4');
			Size = 0;
			Timeout = 0;
			Retries = 0;
			Interval = 0;
			Depth = 0;
			Delay = 0;
			Level = 0;
			Path = ResponseParser.DecodeStringAlternate(7, 333513045, '\u0093');
			Width = 0;
			Height = 0;
			Priority = 0;
			Label = ResponseParser.DecodeStringAlternate(6, 333513044, 'Õ');
			Slot = 0;
			Title = ResponseParser.DecodeStringAlternate(8, 333513050, 'é');

			Flags = buffer.ReadInt32();
			if (version >= 4) {
				Mode = buffer.ReadByte();
				// From version 4 on, the directory state comes from a type byte equal to 2. Below
				// version 4 it comes from Size instead.
				IsFlagged = Mode == 2;
			}
			if ((Flags & 1) == 1) {
				Offset = buffer.ReadInt64();
			}
			if (version >= 6 && (Flags & 1024) == 1024) {
				Limit = buffer.ReadInt64();
			}
			if (version < 4) {
				if ((Flags & 2) == 2) {
					// Below version 4, owner and group arrive as two numeric ids under bit 2. From
					// version 4 on, they arrive as two strings under bit 128.
					Name = SubExpressionWrapper.ToText<object>(buffer.ReadInt32(), 'ͻ', 824);
					Alias = SubExpressionWrapper.ToText<object>(buffer.ReadInt32(), 'ˍ', 654);
				}
			} else {
				if ((Flags & 128) == 128) {
					Name = buffer.ReadText();
					Alias = buffer.ReadText();
				}
			}
			if ((Flags & 4) == 4) {
				Size = buffer.ReadInt32();
				if (version < 4) {
					// Below version 4 there is no type byte, so bit 16384 of the permission word
					// marks a directory.
					IsFlagged = (Size & 16384) == 16384;
				}
			}
			if (version < 4) {
				if ((Flags & 8) == 8) {
					// Wire times are multiplied by Scale (1000), so a wire value of 5 is stored as
					// 5000.
					Timeout = buffer.ReadInt32() * Scale;
					Delay = buffer.ReadInt32() * Scale;
				}
			} else {
				if ((Flags & 8) == 8) {
					Timeout = buffer.ReadInt64() * Scale;
					// Bit 256 adds an int32 after each timestamp. The third one and the whole
					// 32768 block are still read, so the stream stays aligned, but their values
					// are dropped.
					if ((Flags & 256) == 256) {
						Retries = buffer.ReadInt32();
					}
				}
				if ((Flags & 16) == 16) {
					Interval = buffer.ReadInt64() * Scale;
					if ((Flags & 256) == 256) {
						Depth = buffer.ReadInt32();
					}
				}
				if ((Flags & 32) == 32) {
					Delay = buffer.ReadInt64() * Scale;
					if ((Flags & 256) == 256) {
						buffer.ReadInt32();
					}
				}
				if ((Flags & 32768) == 32768) {
					buffer.ReadInt64();
					if ((Flags & 256) == 256) {
						buffer.ReadInt32();
					}
				}
			}
			if (version >= 4) {
				if ((Flags & 64) == 64) {
					Path = buffer.ReadText();
				}
			}
			if (version >= 5) {
				if ((Flags & 512) == 512) {
					Width = buffer.ReadInt32();
					// Version 5 carries only Width under bit 512. Version 6 adds Height after it.
					if (version >= 6) {
						Height = buffer.ReadInt32();
					}
				}
			}
			if (version >= 6) {
				if ((Flags & 2048) == 2048) {
					Priority = buffer.ReadByte();
				}
				if ((Flags & 4096) == 4096) {
					Label = buffer.ReadText();
				}
				if ((Flags & 8192) == 8192) {
					Slot = buffer.ReadInt32();
				}
				if ((Flags & 16384) == 16384) {
					Title = buffer.ReadText();
				}
			}
			// FlagMask is bit 31, so this only holds when Flags is negative. The count is followed
			// by that many pairs of strings, which are read and dropped. A count of zero or less
			// reads nothing more.
			if ((Flags & FlagMask) == FlagMask) {
				int count = buffer.ReadInt32();
				for (int z = 0; z < count; z++) {
					buffer.ReadText();
					buffer.ReadText();
				}
			}
		}
		#endregion
		#region Methods

				// Methods

		public void ReadFields(ByteBuffer3 buffer, int version)
		{
			int mask = 0;
			// The mask keeps only the bits this method can write for the version. Bits 2 and 1024
			// are cleared from version 4 on, and bit 31 is never kept, so extended entries are not
			// written.
			if (version >= 6)
				mask = Flags & 31741;
			else if (version >= 5)
				mask = Flags & 1021;
			else if (version >= 4)
				mask = Flags & 509;
			else
				mask = Flags & 15;
			buffer.WriteInt32(mask);
			// The type byte is written for every version from 4 on, even when no other bit is set.
			if (version >= 4)
				buffer.WriteInt8(Mode);
			if ((mask & 1) == 1)
				buffer.WriteInt64(Offset);
			
			if (version >= 4)
			{
				if ((mask & 128) == 128)
				{
					buffer.WriteString(Name);
					buffer.WriteString(Alias);
				}
			}
			else if ((mask & 2) == 2)
			{
				// A name that converts to id 0 is replaced before writing. If the conversion
				// throws, 0 is written instead, so the id slot is never skipped.
				if (execmodel.ExistsExecutor.ToInt32<string>(Name, 'ˆ', '˲') == 0)
					Name = MelmeTro.core.ConnectionOption.DecodeString(4, 1116023729, 1);
				if (execmodel.ExistsExecutor.ToInt32<string>(Alias, 'ɯ', 'ɛ') == 0)
					Alias = MelmeTro.core.ConnectionOption.DecodeString(version, 1116023733, 5);
				try
				{
					buffer.WriteInt32(execmodel.ExistsExecutor.ToInt32<string>(Name, '\u0088', '½'));
				}
                catch (global::System.Exception exception)
                {
                    buffer.WriteInt32(0);
                }
                try
                {
                    buffer.WriteInt32(execmodel.ExistsExecutor.ToInt32<string>(Alias, 'ϴ', 'ρ'));
                }
                catch (global::System.Exception exception2)
                {
                    buffer.WriteInt32(0);
                }
			}
			
			if ((mask & 4) == 4)
				buffer.WriteInt32(Size);
			
			if (version >= 4)
			{
				if ((mask & 8) == 8)
				{
					// Dividing by Scale truncates: 5999 goes out as 5.
					buffer.WriteInt64(Timeout / Scale);
					if ((mask & 256) == 256)
						buffer.WriteInt32(Retries);
				}
				if ((mask & 16) == 16)
				{
					buffer.WriteInt64(Interval / Scale);
					if ((mask & 256) == 256)
						buffer.WriteInt32(Depth);
				}
				if ((mask & 32) == 32)
				{
					buffer.WriteInt64(Delay / Scale);
					if ((mask & 256) == 256)
						buffer.WriteInt32(Level);
				}
				if ((mask & 64) == 64)
				{
					buffer.WriteString(Path);
				}
			}
			else
			{
				if ((mask & 8) == 8)
				{
					// Below version 4 both times are cast to int32, so values beyond the int range
					// wrap. Both are written under bit 8 alone, matching the read.
					buffer.WriteInt32((int)(Timeout / Scale));
					buffer.WriteInt32((int)(Delay / Scale));
				}
			}
            if (version >= 5 && (mask & 512) == 512)
            {
                buffer.WriteInt32(Width);
                if (version >= 6)
                    buffer.WriteInt32(Height);
            }
			if (version >= 6)
			{
				if ((mask & 2048) == 2048)
					buffer.WriteInt8(Priority);
				if ((mask & 4096) == 4096)
					buffer.WriteString(Label);
				if ((mask & 8192) == 8192)
					buffer.WriteInt32(Slot);
				if ((mask & 16384) == 16384)
					buffer.WriteString(Title);
			}
		}
		
		/// <summary>
		/// Renders the permissions as ten characters. Position 0 is set to 'd' for a directory.
		/// Positions 1 to 9 follow bits 256 down to 1, and each cleared bit becomes '-'. For
		/// example, Size 0755 gives rwxr-xr-x after the first character.
		/// </summary>
		public string ToText()
		{
			object chars = StringDecoder.EncodeDefault(ResponseParser.DecodeStringFromTable(0, 851917967, '\u008E'));

			if (IsFlagged || GetModeValue() == 2)
			{
				((byte[])chars)[0] = 100;
			}

			int bit = 256;
			for (int index = 1; bit > 0; bit /= 2, index++)
			{
				if ((bit & Size) != bit)
				{
					((byte[])chars)[index] = 45;
				}
			}
			
			return StringDecoder.DecodeAll((byte[])chars);
		}
		
		public int GetFlags()
		{
			int value = Flags;
			return value;
		}
		public void SetFlags(int value)
		{
			Flags = value;
		}
		
		public long GetOffset()
		{
			long value = Timeout;
			return value;
		}
		public void SetOffset(long value)
		{
			Timeout = value;
		}
		
		public int GetDepthValue()
		{
			int value = Retries;
			return value;
		}
		public void SetDepthValue(int value)
		{
			Retries = value;
		}
		
		public string GetPath()
		{
			return Path;
		}
		public void SetPath(string value)
		{
			Path = value;
		}
		
		public long GetLimit()
		{
			long value = Limit;
			return value;
		}
		public void SetLimit(long value)
		{
			Limit = value;
		}
		
		public int GetWidth()
		{
			int value = Width;
			return value;
		}
		public void SetWidth(int value)
		{
			Width = value;
		}
		
		public int GetHeight()
		{
			int value;
			value = Height;
			return value;
		}
		
		public void SetHeight(int value)
		{
			Height = value;
		}
		
		public long GetInterval()
		{
			long value;
			value = Interval;
			return value;
		}
	
		public void SetInterval(long value)
		{
			Interval = value;
		}
		
		public int GetMode()
		{
			int value;
			value = Depth;
			return value;
		}
	
		public void SetMode(int value)
		{
			Depth = value;
		}
		
		public long GetSlotOffset()
		{
			long value = Offset;
			return value;
		}
		public void SetSlotOffset(long value)
		{
			Offset = value;
		}
		
		public int GetModeValue()
		{
			int value = Mode;
			return value;
		}
		public void SetModeValue(int value)
		{
			Mode = value;
		}
		
		public string GetAlias()
		{
			return Alias;
		}
		public void SetAlias(string value)
		{
			Alias = value;
		}
		
		public bool IsFlaggedValue()
		{
			return IsFlagged;
		}
		
		public int GetSlot()
		{
			int value = Slot;
			return value;
		}
		public void SetSlot(int value)
		{
			Slot = value;
		}
		public string GetTitle()
		{
			return Title;
		}
		public void SetTitle(string value)
		{
			Title = value;
		}
		
		public string GetLabel()
		{
			return Label;
		}
		public void SetLabel(string value)
		{
			Label = value;
		}
		
		public long GetDelay()
		{
			long value = Delay;
			return value;
		}
		public void SetDelay(long value)
		{
			Delay = value;
		}
		
		public int GetLevel()
		{
			int value;
			value = Level;
			return value;
		}
		
		public void SetLevel(int value)
		{
			Level = value;
		}
		
		public string GetName()
		{
			return Name;
		}
		public void SetName(string value)
		{
			Name = value;
		}
		
		public int GetSize()
		{
			int value;
			value = Size;
			return value;
		}
	
		public void SetSize(int value)
		{
			Size = value;
		}
		
		/// <summary>
		/// Permissions are shown in base 8, so 493 becomes "755".
		/// </summary>
		public string GetSizeText()
		{
			return ValueConverter3.ToRadixString(Size, 8, 966, 994);
		}

		public void ParseSizeText(string value)
		{
			// A null or empty text clears all permission bits instead of failing.
			if (StringDecoder.IsNullOrEmpty(value))
			{
				Size = 0;
			}
			else
			{
				Size = SqlBaseStatement.ParseIntWithRadix<string>(value, 8, 407, 449);
			}
		}
		/// <summary>
		/// Sets FlagMask to bit 31 and Scale to 1000. The constructor and ReadFields both depend on
		/// these two values.
		/// </summary>
		static ProfileSettings()
		{
			QueryNormalizer2.RegisterResourceResolver();
			FlagMask = 2147483648u;
			Scale = 1000L;
		}
		
		public int GetPriority()
		{
			int value = Priority;
			return value;
		}
		public void SetPriority(int value)
		{
			Priority = value;
		}
		#endregion
	}
	#endregion
	#endregion
}
