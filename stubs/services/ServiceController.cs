// Stand-in for System.ServiceProcess.ServiceController (Mono's is not implemented here and there is no
// service manager): the members ODBCUtils calls, compiled into it, over a state the stand-in keeps.
// A service is a file named after it in the folder named by the environment variable SERVICE_STATE_DIR,
// holding its status ("Running" or "Stopped"); without such a file the service is not found. Stop writes
// "Stopped" into it.
using System;
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
	internal enum ServiceControllerStatus
	{
		Stopped = 1,
		Running = 4,
	}

	internal class ServiceController
	{
		private string _name;
		private string _file;

		public ServiceController( string name )
		{
			_name = name;
			_file = Path.Combine( Environment.GetEnvironmentVariable( "SERVICE_STATE_DIR" ) ?? "", name );
		}

		public ServiceControllerStatus Status
		{
			get
			{
				if( !File.Exists( _file ) )
				{
					throw new InvalidOperationException( "Service " + _name + " was not found." );
				}
				return ( ServiceControllerStatus )Enum.Parse( typeof( ServiceControllerStatus ), File.ReadAllText( _file ).Trim() );
			}
		}

		public void Stop()
		{
			File.WriteAllText( _file, ServiceControllerStatus.Stopped.ToString() );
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
	}
}
