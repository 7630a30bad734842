/*
 * Runs jobs on a limited set of background threads. Each worker starts with the job that caused
 * its creation, then takes further jobs from a shared first-in, first-out buffer. Execute creates
 * a worker while the thread count is below the maximum and otherwise queues the job. QueueJob
 * wakes waiting workers, and GetNextJob hands out the oldest job or null, which ends the worker.
 * One monitor guards the worker list and count, the other guards the buffer, and workers report
 * progress through the optional events object.
 */
using System;
using System.Collections;
using System.Threading;


namespace MelmeTro.core
{
	public class ThreadPoolJobExecutor
	{
		private int _maxPoolSize;
		private volatile int _state ;
		/// <summary>
		/// Changed only under _threadPoolMonitor, but Execute reads it without taking that lock.
		/// </summary>
		private volatile int _currThreadCount;
		private readonly ArrayList _threadPool = new ArrayList(  );
		object _threadPoolMonitor = new Object(  );
		object _jobBufferMonitor = new Object(  );
		readonly IList _buffer = new ArrayList();
		private readonly	IJobExecutorEvents _events;

		/// <summary>
		/// States are compared by order, so READY and RUNNING both accept jobs and only SHUTDOWN
		/// rejects them; each worker thread sets RUNNING as it starts.
		/// </summary>
		public const int S_READY = 0;
		public const int S_RUNNING = 1;
		public const int S_SHUTDOWN = 2;

	

		public ThreadPoolJobExecutor(IJobExecutorEvents events, int maxPoolSize)
		{
			_events = events;
			_maxPoolSize = maxPoolSize;
			_currThreadCount = 0;
			_state = S_READY;
		}
		
		public void Execute(IJob job)
		{
			IWorker worker = null;
			// With maxPoolSize 2 and two live workers, a third call skips creation and its job
			// goes to the buffer for the next free worker.
			if(_currThreadCount < _maxPoolSize && _state <= S_RUNNING)
			{
				worker = GetWorker(job);
			}

			// A new worker already owns the job, so it must not also be queued; after shutdown the
			// job is dropped.
			if(worker is JobWorker || _state > S_RUNNING)
				return;

			QueueJob(job);

			if(IsStopping())
				Log("Job queued [{0}]" , job.GetName()  );
		}

		/// <summary>
		/// Counts jobs waiting in the buffer, not jobs running on workers.
		/// </summary>
		public int RunningJobs()
		{
			int size = _buffer.Count;
			return size;
		}

		public void Shutdown()
		{
			if (IsStopping())
				Log("Shutting down", string.Empty);
			// Set before clearing the buffer so a concurrent QueueJob stops adding to it.
			_state = S_SHUTDOWN;
			lock (_jobBufferMonitor)
			{
				_buffer.Clear();
			}
			
			lock (_threadPoolMonitor)
			{
			
				// A worker that already ended has removed itself from this list under the same
				// lock.
				foreach (JobWorker worker in _threadPool) {
					
					worker.CloseThread();
				}
				_threadPool.Clear();
			}
			if (IsStopping())
				this.Log("Shutdown", string.Empty);
		}

        internal bool IsStopping()
        {
            return false;
        }

		IJobExecutorEvents FEvents() {
			return _events as IJobExecutorEvents;
		}
		
		
		/**
		 * 
		 * Utilities
		 * 
		 */
		void QueueJob(IJob job)  {

			lock(_jobBufferMonitor) {
				if(_state <= S_RUNNING){
					_buffer.Add(job);
				}
				// Pulses even when nothing was added, so waiting workers wake, find the buffer
				// empty and exit; Monitor.PulseAll requires the lock to be held.
				ThreadHelpers.PulseLock(_jobBufferMonitor);
			}
			

		}
		
		IJob GetNextJob (JobWorker worker )  {

			IJob job;
			 
			lock(_jobBufferMonitor) {
				if(_buffer.Count <=0) {
					if (IsStopping()) {
						Log("Worker [{0}] waiting for job" , worker.GetWorkerName() , string.Empty );
					}
					// Waits only once, so an empty buffer after a pulse or an interrupt returns
					// null and ends the worker. If one job wakes three idle workers, the first
					// takes it and the other two terminate.
					ThreadHelpers.WaitSafely(_jobBufferMonitor);

					if(_buffer.Count <=0) {
						return null;
					}
				}

				// Taking the oldest entry keeps jobs in queue order.
				job = _buffer[0]  as IJob;
				_buffer.Remove(job);

				if (IsStopping()) {
					Log("Worker [{0}] out of sequence waking" , worker.GetWorkerName() , string.Empty );
				}

			}
			return job;
		}

		JobWorker GetWorker(IJob job) {

			JobWorker worker;
			lock(_threadPoolMonitor) {


				// The first job goes to the worker directly rather than through the buffer.
				worker = new JobWorker(this, job);
				Thread t = new Thread(worker.ThreadEntry);
				t.IsBackground = true;

			 

				worker.SetThread(t);

			 
				
				_threadPool.Add(worker) ;
				_currThreadCount ++;

				// Fires the init event and starts the thread; it does not wait for the thread.
				worker.WaitForThread();

				if (IsStopping())
					Log("Creating worker [{0}] for job [{1}]" ,  worker.GetWorkerName() , job.GetName() );
			}

			return worker;

		}

		void Log(string format, string arg0,string arg1)  {
			Console.WriteLine( Utilities.FormatString(format ,new string[] {arg0 ,arg1}) );
		}


		void Log(string format, string arg0) {
			Console.WriteLine( Utilities.FormatString(format ,new string[]{arg0}) );
		}
		

		/*
		 * Worker Class
		 */

		internal sealed class JobWorker : IWorker	{
			
			IJob _job;
			

			IJobExecutorEvents _events;

			ThreadPoolJobExecutor _executor;
			object _jobMonitor;
			volatile Thread _thread;
			volatile object _payload;
			bool _isDebug;
			string _id;
			
			
			public JobWorker(ThreadPoolJobExecutor executor, IJob job) {
				_jobMonitor = new object();
				_executor = executor;
				_job = job;
				_events = executor.FEvents();
				_isDebug = executor.IsStopping();
			}

			public void ThreadEntry() {
				_executor._state = S_RUNNING;
				SafeStart();

				// Loops until GetNextJob returns null; worker_JobExecuting catches job exceptions,
				// so they never end this loop.
				while(_job != null){
					if(_isDebug ){
						_executor.Log("Worker [{0}] got job [{1}]" , _id , _job.GetName() );
					}

					worker_JobExecuting(this, _job);

					if(_isDebug ){
						_executor.Log("Worker [{0}] done executing [{1}]" , _id , _job.GetName()    );
					}

					_job = _executor.GetNextJob(this);
				}

				// Removal and decrement happen together under the pool lock, which frees a slot
				// for Execute to create a replacement worker.
				lock (_executor._threadPoolMonitor) {
					_executor._threadPool.Remove(this);
					_executor._currThreadCount--;
				}
				SafeTerminate();

				if(_isDebug ){
					_executor.Log("Worker [{0}] terminated" , _id );
				}
			}

			private void Init() {
				if(_events != null){
					_events.FireWorkerInit(this)   ;
				}
			}

			private void SafeStart() {
				if(_events != null){
					_events.FireWorkerStarted( this) ;
				}
			}

			private void SafeTerminate() {
				if(_events != null){
					_events.FireWorkerTerminated( this) ;
				}
			}

			private void OnJobExecuting(IJob job) {
				if(_events != null){
					_events.FireJobExecuting( this , job );
				}
			}
			private void OnJobExecuted(IJob job) {
				if(_events != null){
					_events.FireJobExecuted( this,job) ;
				}
			}
			private void OnJobError(IJob job, Exception ex)  {
				if(_events != null){
					_events.FireJobError( this,job, ex) ;
				}
			}

			/// <summary>
			/// Exceptions from Interrupt or Abort are swallowed, so Shutdown goes on to the next
			/// worker.
			/// </summary>
			public void CloseThread() {
				try {
					_thread.Interrupt();
					_thread.Abort();
					if (_executor.IsStopping()) {
						_executor.Log("Worker [{0}] killed" , _id );
					}
				}catch(Exception) {
				}
			}

			public string GetWorkerName() {
				return _id;
			}
		 

			private void worker_JobExecuting(IWorker worker, IJob job ) {
				lock (_jobMonitor) {
					OnJobExecuting(job);
					try {
						if (_executor.IsStopping()) {
							_executor.Log("Worker [{0}] executing job [{1}]" , _id , _job.GetName() );
						}
						job.Run(worker);
					}catch(Exception ex){
						OnJobError(job , ex);
					}finally {
						// Also runs after a failure, so a failed job reports error and then
						// executed.
						OnJobExecuted( job);
					}
				}
			}
			

			public void  SetThread(Thread thread) {

				_thread = thread;
				// The worker's name is the thread's hash code as text.
				_id = _thread.GetHashCode() + "";

			}
		
			public void SetPayload(object payload) {
				_payload = payload;
			}

			public object GetPayload() {
				return _payload;
			}
			
			public void WaitForThread() {
				Init();
				_thread.Start();
			}

			internal sealed class BrokerSettingsHolder {
				internal SQLBrokerSettings Settings;

				internal BrokerSettingsHolder() {
				}
			}

		}

		internal static class ThreadHelpers {

			public static void PulseLock(object monitor) {
				Monitor.PulseAll(monitor);
			}

			/// <summary>
			/// An interrupt is swallowed, so the caller returns normally and rechecks the buffer.
			/// </summary>
			public static void WaitSafely(object monitor) {
				try {
					Monitor.Wait(monitor);
				} catch (ThreadInterruptedException) {
				}
			}
		}
	}
}
