/*
 * Base disposable whose finalizer calls the virtual Dispose, so a subclass override also runs at
 * finalization.
 */
using System;
using System.ComponentModel;

namespace DataAccess;

[EditorBrowsable(EditorBrowsableState.Never)]
internal class PlatformDisposable : IDisposable
{
	protected static bool IsWin32NT;

	~PlatformDisposable()
	{
		Dispose();
	}

	public virtual void Dispose()
	{
	}

	public PlatformDisposable()
	{
	}

	static PlatformDisposable()
	{
		QueryNormalizer2.RegisterResourceResolver();
		// Set once, when the type is first used, and shared by all subclasses through the
		// protected static field.
		IsWin32NT = ChunkedPacketWriter.ResolvePlatform<OperatingSystem>(DhKeyDecoder.GetOperatingSystemVersion(650, 693), 370, 337) == PlatformID.Win32NT;
	}
}
