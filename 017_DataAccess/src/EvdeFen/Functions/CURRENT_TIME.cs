using System;

using MelmeTro.core;

namespace EvdeFen.Functions {
  /// <summary>
  ///  Returns the current time as a value. 
  ///  This function can only be called with no arguments.
  /// </summary>
  internal class CURRENT_TIME : DbFunction {
  
    public CURRENT_TIME() : base("CURRENT_TIME", 17, 0, 0) { }
    
    public override object Evaluate(object[] parameters) {
      // Rejects any call that passes arguments.
      CheckParameters(parameters);
      
      //Get the current local time
      MIRORELDateTime localTime = (MIRORELDateTime) MIRORELDateTime.Now();
      // The modulo keeps the hour within 0 to 23.
      int hour = localTime.GetHour() % 24;

      // Ticks are 100 ns, so one second is 10,000,000 ticks and one millisecond 10,000; e.g.
      // 14:30:05.250 gives 522,052,500,000 ticks added to the empty-date base.
      long time = ((long) hour) * 10000000L * 3600
        + ((long) localTime.GetMinute()) * 10000000L * 60
        + ((long) localTime.GetSecond()) * 10000000L
        + ((long) localTime.GetMillisecond()) * 10000L 
        + MetadataUtil.EMPTY_DATE_VALUE;

      Object __mirorel_time;
      __mirorel_time = new MIRORELDateTime(time, false);

      //Set the time zone to LOCAL
      ((MIRORELDateTime) __mirorel_time).SetDateTimeKind((int) DateTimeKind.Local);
      
      Object result = ((MIRORELDateTime) __mirorel_time);
      return result;
    }
  }
}
