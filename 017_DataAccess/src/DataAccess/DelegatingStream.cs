/*
 * A pass-through Stream wrapper: every member forwards through a helper call to the stream kept in
 * holder, with no buffering or state of its own beyond that reference. Close runs the base close
 * first and then closes the inner stream if one is set.
 */
using DataAccess;

namespace DataAccess {
internal sealed class DelegatingStream : ByteStream
{
	public DelegatingStream(System.IO.Stream a)
	{
		// holder comes from its field initializer before this body runs, so it exists here; a null
		// argument leaves holder.Stream null.
		this.holder.Stream = (a as System.IO.Stream);
	}

	public override bool CanRead
	{
		get
		{
			return nsoftware.IPWorks.DefaultEXMLpEvents.CheckStreamCapability<System.IO.Stream>(this.holder.Stream, 950, 968);
		}
	}

	public override bool CanSeek
	{
		get
		{
			return nsoftware.IPWorks.DefaultEXMLpEvents.CheckStreamCapability<System.IO.Stream>(this.holder.Stream, 612, 537);
		}
	}

	public override bool CanWrite
	{
		get
		{
			return EvdeFen.Functions.CONTAINS.CheckWritable<System.IO.Stream>(this.holder.Stream, 715, 750);
		}
	}

	public override void Flush()
	{
		ProfileSettings2.FlushStream<System.IO.Stream>(this.holder.Stream, 559, 608);
	}

	public override long Length
	{
		get
		{
			return ExceptionHelper.GetStreamLength<System.IO.Stream>(this.holder.Stream, 'ϔ', 'ε');
		}
	}

	public override long Position
	{
		get
		{
			return Pkcs1Padder.GetStreamOffset<System.IO.Stream>(this.holder.Stream, 487, 468);
		}
		set
		{
			DataAccess.AesCipher3.CbcDecryptor.PrepareStream<System.IO.Stream>(this.holder.Stream, value, 385, 'ǀ');
		}
	}

	public override int Read(byte[] a, int b, int c)
	{
		return CommandDispatchHandler.ReadFully<System.IO.Stream>(this.holder.Stream, a, b, c, 'ɔ', 519);
	}

	public override long Seek(long a, System.IO.SeekOrigin b)
	{
		return DataAccess.AesManagedCipher.SeekPosition<System.IO.Stream>(this.holder.Stream, a, b, 985, 969);
	}

	public override void SetLength(long a)
	{
		SharedState.SetStreamLength<System.IO.Stream>(this.holder.Stream, a, 834, '̮');
	}

	public override void Write(byte[] a, int b, int c)
	{
		MelmeTro.Formatters.mathround.WriteSegment<System.IO.Stream>(this.holder.Stream, a, b, c, 'R', 45);
	}

	public override void Close()
	{
		base.Close();
		// Unlike BufferedStreamWrapper, this class keeps the reference after closing, so a second
		// Close reaches the inner stream again.
		if (this.holder.Stream != null)
		{
			MelmeTro.core.PreEvalModifier.CloseStream<System.IO.Stream>(this.holder.Stream, 309, 'Ĥ');
		}
	}

	// Fields
	private MelmeTro.Formatters.utcnow.StreamHolder holder = new MelmeTro.Formatters.utcnow.StreamHolder();
}}
