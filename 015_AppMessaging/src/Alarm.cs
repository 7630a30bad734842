namespace App.Messaging
{
 using System;

/**
  *  Represents the information within a VALARM block of an iCalendar file.
  */

 sealed class Alarm
 {
  // instance data
  private string mAttachment;
  /// <summary>
  /// Optional media type of the attachment; when non-empty it is written as an FMTTYPE parameter on
  /// the attachment line.
  /// </summary>
  private string mAttachmentFmtType;
  private string mDuration;
  private string mDescription;
  private string mAttendee;
  private string mSummary;
  private string mTrigger;
        private int mRepeat;
        /// <summary>
        /// Holds one of cNONE through cEMAIL; SetAction rejects anything outside 0 to cMAX-1.
        /// </summary>
        private int mAction;
 
  // constants for action
  private const int cNONE  = 0;
  private const int cAUDIO = 1;
  private const int cDISPLAY=2;
  private const int cEMAIL = 3;
  /// <summary>
  /// Upper bound only, not an action: SetAction accepts values below this, so a new action must be
  /// added before it and cMAX raised.
  /// </summary>
  private const int cMAX   = 4;

  // error codes
  private const int cVEX_INVALID_DATA = 222;
  private const int cNO_TRIGGER = 702;
  private const int cINVALID_DURATION = 703;


  /**
   *  Default constructor.  Initialize all data to empty.
   *
   * @postconditions  all values are initialized to zero or empty
   **/
  public Alarm()
  {
                       Reset();
  } // end of default constructor



  /**
   *  Constructor to create an alarm with the specified trigger and action.
   *
   * @param    string alarmTrigger  The alarm trigger.
   * @param    int alarmAction  The alarm action.
   *
   * @exception CodedException When the action is not valid.
   **/
  public Alarm (string alarmTrigger, int alarmAction)
  {
                       Reset();
                       // The trigger is stored as given; an empty trigger is accepted here and
                       // rejected only when serializing.
                       SetTrigger(alarmTrigger);
                       SetAction(alarmAction);
  } // end of constructor




/**
 *  Initialize all the member data.
 */

 public void Reset()
 {
  // initialize values
  mAttachment = "";
  mAttachmentFmtType = "";
  mDuration = "";
  mDescription = "";
  mAttendee = "";
  mSummary = "";
  mTrigger = "";
  mAction = cNONE;
  mRepeat = 0;
 } // Reset()



 /**
  *  Set the value of Action.  Throw an exception if value is invalid.
  *
  * @param       int alarmAction  The new value of Action.
  * @postconditions Action set to new value
  *
  * @exception CodedException When the new value of Action is not valid.
  */
 public void      SetAction (int alarmAction)
  {
   // Valid actions are 0 to 3; for example 4 or -1 throws and leaves the previous action
   // unchanged.
   if (alarmAction < 0 || alarmAction >= cMAX)
    {
     throw new CodedException(cVEX_INVALID_DATA, "Invalid value for AlarmAction.");
    } // end of if
    mAction = alarmAction;
  }


 public void SetAttachment (string attachment)
  {
   mAttachment = attachment;
  }

 public void SetFormatType (string fmtType)
  {
   mAttachmentFmtType = fmtType;
  }

 public void SetDuration (string duration)
  {
   mDuration = duration;
  }

 public void SetDescription (string description)
  {
   mDescription = description;
  }

 public void SetAttendee (string attendee)
  {
   mAttendee = attendee;
  }

 public void SetSummary (string summary)
  {
   mSummary = summary;
  }

 public void SetTrigger (string trigger)
  {
   mTrigger = trigger;
  }

 public void SetRepeatCount (int repeat)
  {
   mRepeat = repeat;
  }


 public int GetAction()
  {
   return mAction;
  }

 public string GetAttachment()
  {
   return mAttachment;
  }

 public string GetFormatType()
  {
   return mAttachmentFmtType;
  }

 public string GetDuration()
  {
   return mDuration;
  }

 public string GetDescription()
  {
   return mDescription;
  }

 public string GetAttendee()
  {
   return mAttendee;
  }

 public string GetSummary()
  {
   return mSummary;
  }

 public string GetTrigger()
  {
   return mTrigger;
  }

 public int GetRepeatCount()
  {
   return mRepeat;
  }



 /**
  *  Build the specified vAlarm block into this object's data values.
  *
  * @param  XmlMarkupParser  piece   Parsed component data.
  * @param     string         label   Path of the alarm block.
  */
 public void ReadFrom (XmlMarkupParser piece, string label)
  {
   ComponentReader    parse = new ComponentReader();
   // The action is read first but applied after the other fields, so an unknown action string
   // still loads every other field and ends as cNONE.
   string  action = parse.findValue(piece, label, "/ACTION");

   SetDuration( parse.findValue(piece, label, "/DURATION") );
   SetDescription( parse.findValue(piece, label, "/DESCRIPTION") );
   SetAttendee( parse.findValue(piece, label, "/ATTENDEE") );
   SetSummary( parse.findValue(piece, label, "/SUMMARY") );
   SetTrigger( parse.findValue(piece, label, "/TRIGGER") );
   SetAttachment( parse.findValue(piece, label, "/ATTACH") );
   // The repeat value is converted from text; a REPEAT entry that is absent yields whatever
   // stringToInt returns for that input.
   SetRepeatCount( parse.stringToInt( parse.findValue(piece, label, "/REPEAT") ) );
   // Matching is exact and case-sensitive, so "audio" falls through to cNONE.
   if (action.Equals("AUDIO"))
    {
     SetAction(cAUDIO);
    }
   else if (action.Equals("DISPLAY"))
    {
     SetAction(cDISPLAY);
    }
   else if (action.Equals("EMAIL"))
    {
     SetAction(cEMAIL);
    }
   else
    {
     SetAction(cNONE);
    }

   // optional attachment data
   try
    {
     // Moves the parser to the alarm block so the FMTTYPE attribute is read from it; if either
     // call throws CodedException the format type keeps its prior value.
     piece.ValidateXPath(label);
     SetFormatType(piece.GetAttributeValueByName("FMTTYPE"));
    }
   catch (CodedException)
    {
    }
  } // ReadFrom()


 
 /**
  *  Build and return a .ics compliant vAlarm string based on instance data.
  *
  * @return string representation of this class, in .ics format
  *
  * @exception CodedException Invalid data encountered
  */
 public string Serialize ()
  {
   ByteBuffer2     temp = new ByteBuffer2();
   string        tempParam = "";

   // An alarm with no action produces no output at all rather than an error.
   if (GetAction() == cNONE)
    {
     return "";
    }

   // Checked before the duration rule, so a missing trigger is reported even when duration and
   // repeat also disagree.
   if (mTrigger.Length == 0)
    {
     throw new CodedException(cNO_TRIGGER, "A Trigger is required for each alarm.");
    }

   // ensure default values are valid
   if (mDuration.Length > 0 && mRepeat == 0)
    {
     throw new CodedException(cINVALID_DURATION, "Alarm Duration and Repeat must both have a value, or both be 0.");
    }
   if (mDuration.Length == 0 && mRepeat > 0)
    {
     throw new CodedException(cINVALID_DURATION, "Alarm Duration and Repeat must both have a value, or both be 0.");
    }

   // build the attachment parameter
   if (GetFormatType().Length > 0)
    {
     // Built once and shared by the AUDIO and EMAIL cases; empty when no format type is set.
     tempParam = "FMTTYPE=" + GetFormatType().Trim();
    }

   // build the vAlarm
   CalDavClient.WriteValueProperty(temp, "BEGIN", "VALARM");
   CalDavClient.WriteValueProperty(temp, "TRIGGER", GetTrigger());
   CalDavClient.WriteValueProperty(temp, "DURATION", GetDuration());
   // Repeat is always written, including 0, while the other lines depend on how CalDavClient
   // handles empty values.
   CalDavClient.WriteIntProperty(temp,"REPEAT", GetRepeatCount());
   switch (GetAction())
    {
     case cAUDIO:  // AUDIO has additional attachment info
                   CalDavClient.WriteValueProperty(temp, "ACTION", "AUDIO");
                   CalDavClient.WritePropertyWithParams(temp, "ATTACH", GetAttachment(), tempParam);
                   break;
     case cDISPLAY: // DISPLAY has additional description
                CalDavClient.WriteValueProperty(temp, "ACTION", "DISPLAY");
                CalDavClient.WriteValueProperty(temp, "DESCRIPTION", GetDescription());
                   break;
     case cEMAIL:  // EMAIL has additional summary, description, attendee, attachment
                   CalDavClient.WriteValueProperty(temp, "ACTION", "EMAIL");
                   CalDavClient.WriteValueProperty(temp, "SUMMARY", GetSummary());
                   CalDavClient.WriteValueProperty(temp, "DESCRIPTION", GetDescription());
                   CalDavClient.WriteValueProperty(temp, "ATTENDEE", GetAttendee());
                   CalDavClient.WritePropertyWithParams(temp, "ATTACH", GetAttachment(), tempParam);
                   break;
     default:
                   // Reached only if mAction holds a value outside the known cases, since cNONE
                   // already returned above.
                   throw new CodedException(cVEX_INVALID_DATA, "Invalid action encountered when building an alarm.");
    }
   CalDavClient.WriteValueProperty(temp, "END", "VALARM");

   return temp.ToString();
  } // end of Serialize()



  /**
   *  Return a copy of this object.
   *
   * @return object  Copy of this object
   */
  public object Clone()
   {
    // Shallow copy; the fields are strings and ints, so the copy shares no state that can change.
    return MemberwiseClone();
   } // end of Clone()



 /**
  *  Duplicate a reference to an Alarm object.
  *
  * @param  object altIn  The reference to copy.  May be an Alarm object.
  * @return Alarm  Duplicate of object, or null if the reference is null.
  */
 public static Alarm CopyOf(object altIn)
  {
   Alarm  altOut = null;    // result

   if (altIn != null)
    {
     // create the appropriate new object
     altOut = new Alarm();
     // make a copy if the class matches
     if (altIn is Alarm)
      {
       Alarm   thisObject = (Alarm) altIn;
       altOut.mAttachment = thisObject.mAttachment;
          altOut.mAttachmentFmtType = thisObject.mAttachmentFmtType;
          altOut.mDuration = thisObject.mDuration;
          altOut.mDescription = thisObject.mDescription;
          altOut.mAttendee = thisObject.mAttendee;
          altOut.mSummary = thisObject.mSummary;
          altOut.mTrigger = thisObject.mTrigger;
          altOut.mRepeat = thisObject.mRepeat;
          altOut.mAction = thisObject.mAction;
        } // end of same type

    } // end of object exists

   return altOut;
  } // end of CopyOf()


 /**
  *  Compare the 2 objects.
  *
  * @param  object one  First object to compare.
  * @param  object two  Second object to compare.
  * @return bool  True if both objects are the same.
  */
 public static bool AreEqual(object one, object two)
  {
   // validate the input
   Alarm   objOne = ( one==null) ? new Alarm() : (Alarm)one;
   Alarm   objTwo = ( two==null) ? new Alarm() : (Alarm)two;

   // String comparison is ordinal and case-sensitive; a field set to null by a setter throws
   // NullReferenceException here.
   return objOne.mAttachment.Equals(objTwo.mAttachment) &&
          objOne.mAttachmentFmtType.Equals(objTwo.mAttachmentFmtType) &&
          objOne.mDuration.Equals(objTwo.mDuration) &&
          objOne.mDescription.Equals(objTwo.mDescription) &&
          objOne.mAttendee.Equals(objTwo.mAttendee) &&
          objOne.mSummary.Equals(objTwo.mSummary) &&
          objOne.mTrigger.Equals(objTwo.mTrigger) &&
          objOne.mRepeat == objTwo.mRepeat &&
          objOne.mAction == objTwo.mAction;

  } // end of AreEqual()


 } // end of class declaration


} // end of namespace
