namespace App.Messaging
{
 using System;


/**
  *  Represents a named property with a value and parameters.
  *
  *  @fields
  * name       type      description
  * ====       ====      ===========
  * mName      string    Name of the property
  * mFormat    string    Value
  * mData      string    Parameters
  * @fields
  */

 sealed class IcalProperty
 {
   // instance data
  private string mName;
  /// <summary>
  /// Despite its name this field holds the property value, as GetValue and SetValue show.
  /// </summary>
  private string mFormat;
  /// <summary>
  /// Holds the parameter text, read by GetParameters and written by SetParameters.
  /// </summary>
  private string mData;


  /**
   *  Default constructor.  Initialize all data to empty.
   *
   * @postconditions  all values are initialized to empty
   **/
 public IcalProperty() : this("", "", "")
  {
  } // end of default constructor


  /**
   *  Constructor with name and value; parameters are empty.
   *
   * @param   string newName  Name of the property
   * @param   string newFormat Value.
   **/
 public IcalProperty(string newName, string newFormat) : this(newName, newFormat, "")
  {
  } // end of initializing constructor



  /**
   *  Constructor with name, value and parameters.
   *
   * @param   string newName  Name of the property
   * @param   string newFormat Value.
   * @param   string newData  Parameters.
   **/
 public IcalProperty(string newName, string newFormat, string newData)
  {
    // Arguments are stored unchecked, so null can be stored and later breaks AreEqual.
    mName = newName;
    mFormat = newFormat;
    mData = newData;
  } // end of initializing constructor




  /**
   *  Return the name.
   *
   * @return string  Name
   **/
 public string GetName()
  {
   return mName;
  } // end of GetName()



  /**
   *  Return the value.
   *
   * @return string  Value
   **/
 public string GetValue()
  {
   return mFormat;
  } // end of GetValue()



  /**
   *  Return the parameters.
   *
   * @return string  Parameters
   **/
 public string GetParameters()
  {
   return mData;
  } // end of GetParameters()



  /**
   *  Record the name.
   *
   * @param   string newValue.  Name of the property.
   **/
 public void SetName(string newValue)
  {
   mName = newValue;
  } // end of SetName()



  /**
   *  Record the value.
   *
   * @param   string newValue  Value.
   **/
 public void SetValue(string newValue)
  {
   mFormat = newValue;
  } // end of SetValue()



  /**
   *  Record the parameters.
   *
   * @param   string newValue  Parameters.
   **/
 public void SetParameters(string newValue)
  {
   mData = newValue;
  } // end of SetParameters()



  /**
   *  Return a copy of this object.
   *
   * @return object  Copy of this object
   **/
  public object Clone()
   {
    // Shallow copy; all three fields are strings, so nothing mutable is shared.
    return MemberwiseClone();
   } // end of Clone()



 /**
  *  Duplicate a reference to an IcalProperty object.
  *
  * @param  object obj  The reference to copy.  May be an IcalProperty object.
  * @return IcalProperty  Duplicate of object, or null if the reference is null.
  */
 public static IcalProperty CopyOf(object obj)
  {
   IcalProperty    objOut = null;  // result

   if (obj != null)
    {
     // create the appropriate new object
     objOut = new IcalProperty();
     // make a copy if the class matches
     if (obj is IcalProperty)
      {
       IcalProperty   thisObject = (IcalProperty) obj;
       objOut.mName = thisObject.mName;
       objOut.mFormat = thisObject.mFormat;
       objOut.mData = thisObject.mData;
      } // end of same type

    } // end of object exists

   return objOut;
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
   IcalProperty   objOne = ( one==null) ? new IcalProperty() : (IcalProperty)one;
   // A null argument is treated as a property with all three fields empty, so null equals
   // IcalProperty("", "", ""); any other non-IcalProperty argument throws InvalidCastException.
   IcalProperty   objTwo = ( two==null) ? new IcalProperty() : (IcalProperty)two;

   // Name, value and parameters must all match exactly with ordinal, case-sensitive comparison;
   // "SUMMARY" and "summary" differ.
   return objOne.mName.Equals(objTwo.mName) &&
          objOne.mFormat.Equals(objTwo.mFormat) &&
          objOne.mData.Equals(objTwo.mData);

  } // end of AreEqual()


 } // end of class declaration

} // end of namespace
