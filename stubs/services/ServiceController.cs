// Stand-in for System.ServiceProcess.ServiceController (Mono's is not implemented here and there is no
// service manager): the members ODBCUtils and the SQL gateway's ServiceOperations call, compiled into both,
// over a state the stand-in keeps. A service is a file named after it in the folder named by the
// environment variable SERVICE_STATE_DIR, holding its status ("Running" or "Stopped") and, on a second line,
// its start mode ("Automatic", "Manual" or "Disabled"; Manual without one, as a service created with no
// start type); without such a file the service is not found. GetServices lists that folder; Start writes
// "Running" and Stop "Stopped" into the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
	internal enum ServiceControllerStatus
	{
		Stopped = 1,
		Running = 4,
	}

	internal enum ServiceStartMode
	{
		Automatic = 2,
		Manual = 3,
		Disabled = 4,
	}

	internal class ServiceController : IDisposable
	{
		private string _name;
		private string _file;

		public ServiceController( string name )
		{
			_name = name;
			_file = Path.Combine( StateFolder, name );
		}

		private static string StateFolder
		{
			get { return Environment.GetEnvironmentVariable( "SERVICE_STATE_DIR" ) ?? ""; }
		}

		public static ServiceController[] GetServices()
		{
			List<ServiceController> services = new List<ServiceController>();
			if( Directory.Exists( StateFolder ) )
			{
				foreach( string file in Directory.GetFiles( StateFolder ) )
				{
					services.Add( new ServiceController( Path.GetFileName( file ) ) );
				}
			}
			return services.ToArray();
		}

		public string ServiceName
		{
			get { return _name; }
		}

		public ServiceControllerStatus Status
		{
			get { return ( ServiceControllerStatus )Enum.Parse( typeof( ServiceControllerStatus ), ReadState()[0].Trim() ); }
		}

		public ServiceStartMode StartType
		{
			get
			{
				string[] state = ReadState();
				return state.Length > 1 ? ( ServiceStartMode )Enum.Parse( typeof( ServiceStartMode ), state[1].Trim() ) : ServiceStartMode.Manual;
			}
		}

		public void Start()
		{
			WriteStatus( ServiceControllerStatus.Running );
		}

		public void Stop()
		{
			WriteStatus( ServiceControllerStatus.Stopped );
		}

		public void WaitForStatus( ServiceControllerStatus desiredStatus, TimeSpan timeout )
		{
			DateTime end = DateTime.Now + timeout;
			while( Status != desiredStatus )
			{
				if( DateTime.Now >= end )
				{
					throw new TimeoutException( "Time out has expired and the operation has not been completed." );
				}
				Thread.Sleep( 100 );
			}
		}

		public void Dispose()
		{
		}

		private string[] ReadState()
		{
			if( !File.Exists( _file ) )
			{
				throw new InvalidOperationException( "Service " + _name + " was not found." );
			}
			return File.ReadAllLines( _file );
		}

		// The start mode line, when there is one, stays.
		private void WriteStatus( ServiceControllerStatus status )
		{
			string[] state = ReadState();
			state[0] = status.ToString();
			File.WriteAllText( _file, string.Join( Environment.NewLine, state ) );
		}
	}
}
