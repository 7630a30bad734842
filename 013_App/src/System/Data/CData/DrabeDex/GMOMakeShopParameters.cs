using System;
using System.Collections.Generic;
using System.Data;
using System.Collections;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.IO;
using System.Data.Common;
using System.Runtime.Remoting;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Net.Sockets;
using System.Security.Principal;
using System.Security.Permissions;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using App.ConnectionSettings;
namespace System.Data.CData.DrabeDex
{
    /// <summary>
    /// Provides methods to assist in DataSync registration. Should not be used directly.
    /// </summary>
    /// <exclude />
    [Browsable(false),
    EditorBrowsable(EditorBrowsableState.Never),
    ComVisible(false)]
    public class DataSync
    {
		
		
        /// <summary>
        /// Returns SKU and license values according to the build configuration
        /// </summary>
        /// <param name="infos">Array to contain SKU and license values.</param>	
        public static void GetPROD(String[] infos)
        {

			// Callers must pass an array of at least two elements, or this throws
			// IndexOutOfRangeException.
			infos[0] = "SMPEA";
			infos[1] = "7040";
        }

        /// <summary>
        /// Returns license information.
        /// </summary>
        /// <param name="infos">Array to contain licensing information.</param>
        public static void CheckLicense(String[] infos)
        {
            Int32 dayDif = 0;
			// TimeSpan.Days drops the fractional day toward zero. With 2.9 days left, 2 is
			// reported; with 0.5 days left, 0 is reported even though the expiry has not yet
			// passed.
			dayDif = (new DateTime(2019, 7, 9) - DateTime.Now).Days;
            // After the expiry date the difference is negative, so it is clamped at 0 for the text
            // placed in the array.
            dayDif = (dayDif >= 0) ? dayDif : 0;
			// Callers must pass an array of at least three elements. Slots 0 to 2 are written in
			// order, so a shorter array throws IndexOutOfRangeException after the earlier slots
			// are already set.
			infos[0] = "0";
			infos[1] = dayDif.ToString();
			infos[2] = "BETA LICENSE [" + dayDif + " DAYS LEFT]";
			
			// The array is filled before this check, so the caller's array holds "0" days even
			// when the exception is then thrown. Comparison is against local time, so the cutoff
			// moves with the machine's time zone. The cutoff is the start of that day, which is
			// the same instant used for the day count above.
			if (DateTime.Now.CompareTo(new DateTime(2019, 7, 9)) > 0) throw LicenseExceptionFactory.Create("LicenseException", "The beta version of {0} used by this application has expired.\nPlease visit {1} for an updated version.", new object[] {"CData Data Sync for GMOMakeShop", "www.cdata.example"});
			
        }
    }
}


namespace System.Data.CData.DrabeDex
{
	/// <summary>
	/// An easy-to-user ADO.NET Parameter object that can be passed to human-facing 
	/// controls (like DataGridView) for connections to the GMOMakeShop Data Provider.
	/// </summary>
	public class GMOMakeShopParameter : ProviderParameterBase, ICloneable
	{
		/// <overloads>
		/// Initializes a new, empty instance of the GMOMakeShopParameter class.
		/// </overloads>
		///  
		///  <summary>
		/// Initializes a new, empty instance of the GMOMakeShopParameter class.
		/// </summary> 
		public GMOMakeShopParameter()
		{
			 // Every constructor reaches this call through this(), so each new instance starts
			 // from the base type's default type state before any name, type or value is applied.
			 ResetDbType();
		}
				
		/// <summary>
		/// Initializes a new instance of the GMOMakeShopParameter class that uses the parameter name and data type.
		/// </summary>
		/// <param name="name">The name of the parameter that maps to the column.</param>
		/// <param name="dbType">One of the System.Data.DbType values. </param>
		///  
		/// <include file='RstiDocIncludes.xml' path='docs/Parameters/ParamMember_GMOMakeShopParameter/*' />
		public GMOMakeShopParameter(string name, DbType dbType) : this()
		{
			 ParameterName = name;
			 // The type is set after the name. The overloads that chain through this constructor
			 // then set only Size and SourceColumn.
			 DbType = dbType;
		}
		
		/// <summary>
		/// Initializes a new instance of the GMOMakeShopParameter class that uses the parameter name and a value.
		/// </summary>
		/// <param name="name">The name of the parameter that maps to the column.</param>
		/// <param name="value">An Object that is the value of the GMOMakeShopParameter. </param>
		///  
		/// <include file='RstiDocIncludes.xml' path='docs/Parameters/ParamMember_GMOMakeShopParameter/*' />
		public GMOMakeShopParameter(string name, object value) : this()
		{
			 ParameterName = name;
			 Value = value;
		}

		/// <summary>
		/// Initializes a new instance of the GMOMakeShopParameter class that uses the parameter name and a value.
		/// </summary>
		/// <param name="name">The name of the parameter that maps to the column.</param>
		/// <param name="value">An Int32 that is the value of the GMOMakeShopParameter. </param>
		///  
		/// <include file='RstiRemarksIncludes.xml' path='docs/Parameters/ValueOptimization/*' />
		public GMOMakeShopParameter(string name, int value) : this()
		{
			 ParameterName = name;
			 Value = value;
		}

		/// <summary>
		/// Initializes a new instance of the GMOMakeShopParameter class that uses the parameter name, value, and the data type.
		/// </summary>
		/// <param name="name">The name of the parameter that maps to the column.</param>
		/// <param name="dbType">One of the System.DbType values. </param>
		/// <param name="value">An Int32 that is the value of the GMOMakeShopParameter. </param>
		///  
		/// <include file='RstiRemarksIncludes.xml' path='docs/Parameters/ValueOptimization/*' />
		public GMOMakeShopParameter(string name, object value, DbType dbType) : this()
		{
			 ParameterName = name;
			 DbType = dbType;
					
			 // For Binary, Size is taken from the array length, so the value must be a byte[] or
			 // null. Any other object throws InvalidCastException here, before Value is set. For
			 // example, a 16-byte array gives a Size of 16, and null gives a Size of 0.
			 if (DbType.Binary == dbType)
					Size = (value == null) ? 0 : ((byte[])value).Length;
						
			 // Value is set after Size, so the size derived above is already in place when the
			 // value is stored.
			 Value = value;
		}
		
		/// <summary>
		/// Initializes a new instance of the GMOMakeShopParameter class that uses the parameter name, the data type, and the size.
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="dbType">One of the System.DbType values. </param>
		/// <param name="size">The length of the parameter.</param>
		///  
		/// <include file='RstiDocIncludes.xml' path='docs/Parameters/ParamMember_GMOMakeShopParameter/*' />
		public GMOMakeShopParameter(string name, DbType dbType, int size) : this(name, dbType)
		{
			 Size = size;
		}
		
		/// <summary>
		/// Initializes a new instance of the GMOMakeShopParameter class that 
		/// uses the parameter name, the data type, the size, and the source column name.
		/// </summary> 
		/// <include file='RstiDocIncludes.xml' path='docs/Parameters/ParamMember_GMOMakeShopParameter/*' />
		public GMOMakeShopParameter(string name, DbType dbType, int size, string sourceColumn) : this(name, dbType)
		{
			 Size = size;
			 SourceColumn = sourceColumn;
		}

		/// <summary>
		/// Initializes a new instance of the GMOMakeShopParameter class that 
		/// uses the parameter name, the data type, and the source column name.
		/// </summary> 
		/// <include file='RstiDocIncludes.xml' path='docs/Parameters/ParamMember_GMOMakeShopParameter/*' />
		public GMOMakeShopParameter(string name, DbType dbType, string sourceColumn) : this(name, dbType)
		{
			 SourceColumn = sourceColumn;
		}
		#region Public Static Methods
	
		/// <summary>
		/// Determines whether the given string name is a valid GMOMakeShop parameter name.
		/// </summary>
		/// <param name="name">The string to test.</param>
		/// <returns>
		///  
		/// <include file='GMOMakeShopParameter_Prs.xml' path='docs/IsParam/*' />
		/// </returns>
		public static bool IsParam(string name)
		{
			return GMOMakeShopParameter.IsValidParameterName(name);
		}
		#endregion
		
		#region Public Methods
		
		/// <summary>
		/// Creates a shallow copy of this parameter.
		/// </summary>
		/// <include file='RstiDocIncludes.xml' path='docs/Parameters/ParamMember_GMOMakeShopParameter/*' />
		public virtual GMOMakeShopParameter Clone()
		{
			// Only the name, value, resolved type and direction are carried over. Size,
			// SourceColumn, IsNullable, SourceVersion and SourceColumnNullMapping keep the
			// defaults of a new instance. The Value reference is shared, not copied.
			GMOMakeShopParameter clone = new GMOMakeShopParameter(ParameterName, Value);
			// The type is set through SetResolvedType after construction, so the value-based
			// constructor's typing does not overwrite the source's DbType or its resolvedType.
			clone.SetResolvedType(DbType, resolvedType);
			clone.Direction = Direction;
			return clone;
		}

		/// <summary>
		/// The explicit interface member forwards to the public virtual Clone, so a subclass
		/// override is used in both cases.
		/// </summary>
		object ICloneable.Clone()
		{
			return Clone();
		}
		
		#endregion
		#region Public Properties
					
		/// <summary>
		/// Gets or sets the System.DbType of the parameter.
		/// </summary>
		/// <value></value>
		/// <include file='RstiDocIncludes.xml' path='docs/Parameters/ParamMember_GMOMakeShopParameter/*' />
		public override DbType DbType
		{
			get { return GetDbType(); }
			set { SetDbType(value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the parameter is input-only, output-only, bidirectional, or a stored procedure return value parameter.
		/// </summary>
		/// <include file='RstiDocIncludes.xml' path='docs/Parameters/ParamMember_GMOMakeShopParameter/*' />
		public override ParameterDirection Direction
		{
			get { return GetParameterDirection(); }
			set { SetParameterDirection(value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the parameter accepts null values.
		/// </summary>
		/// <value></value>
		/// <include file='RstiDocIncludes.xml' path='docs/Parameters/ParamMember_GMOMakeShopParameter/*' />
		public override bool IsNullable 
		{
			get { return GetIsNullable(); }
			set { SetIsNullable(value); }
		}
	
		/// <summary>
		/// Gets or sets the name of the GMOMakeShopParameter.
		/// </summary>
		/// <value></value>
		/// <include file='RstiDocIncludes.xml' path='docs/Parameters/ParamMember_GMOMakeShopParameter/*' />
		public override string ParameterName 
		{
			get { return GetParameterName(); }
			set { SetParameterName(value); }
		}

		/// <summary>
		/// Gets or sets the maximum size, in bytes, of the data within the column.
		/// </summary>
		/// <include file='RstiDocIncludes.xml' path='docs/Parameters/ParamMember_GMOMakeShopParameter/*' />
		public override int Size 
		{
			get { return GetSize(); }
			set { SetSize(value); }
		}

		/// <summary>
		/// Gets or sets the name of the source column mapped to the DataSet and used for loading or returning the Value.
		/// </summary>
		/// <value></value>
		/// <include file='RstiDocIncludes.xml' path='docs/Parameters/ParamMember_GMOMakeShopParameter/*' />
		public override string SourceColumn 
		{
			get { return GetSourceColumn(); }
			set { SetSourceColumn(value); }
		}
	        
		/// <summary>
		/// Sets or gets a value which indicates whether the source column is nullable. 
		/// This allows GMOMakeShopCommandBuilder to correctly generate Update statements 
		/// for nullable columns.
		/// </summary>
		/// <include file='RstiDocIncludes.xml' path='docs/Parameters/ParamMember_GMOMakeShopParameter/*' />
		public override bool SourceColumnNullMapping 
		{ 
			get { return GetSourceColumnNullMapping(); } 
			set { SetSourceColumnNullMapping(value); } 
		}	

		/// <summary>
		/// Gets or sets the DataRowVersion to use when you load Value.
		/// </summary>
		/// <include file='RstiDocIncludes.xml' path='docs/Parameters/ParamMember_GMOMakeShopParameter/*' />
		public override DataRowVersion SourceVersion 
		{ 
			get { return GetSourceVersion(); }
			set { SetSourceVersion(value); }
		}

		/// <summary>
		/// Gets or sets the value of the parameter.
		/// </summary>
		/// <value></value>
		/// <include file='RstiDocIncludes.xml' path='docs/Parameters/ParamMember_GMOMakeShopParameter/*' />
		override public object Value
		{
			get { return GetValue(); }
			
			set { SetValue(value); }
		}
		#endregion        
	}
}


namespace System.Data.CData.DrabeDex
{
	using System.IO;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Data;
	using System.Data.Common;

	/// <summary>
	/// A strongly-typed generic collection of GMOMakeShopParameter objects.
	/// </summary>
	public class GMOMakeShopParameterCollection : ProviderParameterCollectionBase
	{
		/// <summary>
		/// The keyed collection indexes parameters by ParameterName, as returned by
		/// MyCollection.GetKeyForItem. It keeps both the insertion order, used by the int indexer,
		/// and a name lookup that uses the default ordinal, case-sensitive string comparer.
		/// </summary>
		KeyedCollection<string, GMOMakeShopParameter> _parameters = new MyCollection();

		/// <summary>
		/// Returns the number of parameters in this collection.
		/// </summary>
		/// <value></value>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_Count/*' />
		public override int Count
		{
			get { return _parameters.Count; }
		}

		/// <summary>
		/// Gets the GMOMakeShopParameter at the particular index.
		/// </summary>
		///  
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_GMOMakeShopParameterIndex/*' />
		public new GMOMakeShopParameter this[string name]
		{		
			get { return (GMOMakeShopParameter)GetParameter(name); }
			set { SetParameter(name, value); }
		}

		/// <summary>
		/// Gets the GMOMakeShopParameter at the particular index.
		/// </summary>
		/// <param name="index">The parameter index.</param>
		///  
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_GMOMakeShopParameterIndex/*' />
		public new GMOMakeShopParameter this[int index]
		{		
			get { return (GMOMakeShopParameter)GetParameter(index); }
			set { SetParameter(index, value); }
		}
		#region Public Methods

		/// <summary>
		/// Expects a GMOMakeShopParameter object.
		/// Adds the specified GMOMakeShopParameter object to the GMOMakeShopParameterCollection. 
		/// </summary>
		/// <param name="gmomakeshopParameter">A GMOMakeShopParameter object.</param>
		/// <returns>The zero-based position of the parameter in the GMOMakeShopParameterCollection</returns>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_Add/*' />
		public override int Add(object gmomakeshopParameter)
		{
			// A value that is not a GMOMakeShopParameter throws InvalidCastException before
			// anything is added.
			GMOMakeShopParameter parameter = (GMOMakeShopParameter) gmomakeshopParameter;
			// Adding a parameter whose name is already present throws ArgumentException, and the
			// collection is left unchanged.
			_parameters.Add(parameter);
			// The returned position is correct only because the keyed collection always appends at
			// the end.
			return Count-1;	
		}

		// type-safe method if the user knows the type
		/// <overloads>Adds the specified GMOMakeShopParameter object to the GMOMakeShopParameterCollection.</overloads>
		/// <summary>
		/// Creates a new instance of a GMOMakeShopParameter object.
		/// This method enables type-safety.
		/// This method requires the user to understand the aliasing and ordinal behavior of GMOMakeShop parameters.
		/// Several overloads exist for constructing the GMOMakeShopParameter.
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <returns>The newly created GMOMakeShopParameter object.</returns>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_AddGMOMakeShopParameter/*' />
		public GMOMakeShopParameter Add(string name)
		{
			// The cast to object selects the name-and-value constructor. Without it, a null
			// literal would be ambiguous with other overloads.
			GMOMakeShopParameter gmomakeshopParameter = new GMOMakeShopParameter(name, (object)null);
			Add((object)gmomakeshopParameter);
			return gmomakeshopParameter;
		}

		/// <summary>
		/// Creates a new instance of a GMOMakeShopParameter object.
		/// This method enables type-safety.
		/// This method requires the user to understand the aliasing and ordinal behavior of GMOMakeShop parameters.
		/// Several overloads exist for constructing the GMOMakeShopParameter.
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="sourceColumn">The name of the source column.</param>
		/// <returns>The newly created GMOMakeShopParameter object.</returns>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_AddGMOMakeShopParameter/*' />
		public GMOMakeShopParameter Add(string name, string sourceColumn)
		{
			// DbType.Object is fixed here because only a name and source column are given.
			GMOMakeShopParameter gmomakeshopParameter = new GMOMakeShopParameter(name, DbType.Object, sourceColumn);
			Add((object)gmomakeshopParameter);
			return gmomakeshopParameter;
		}

		/// <summary>
		/// Creates a new instance of a GMOMakeShopParameter object.
		/// This method enables type-safety.
		/// This method requires the user to understand the aliasing and ordinal behavior of GMOMakeShop parameters.
		/// Several overloads exist for constructing the GMOMakeShopParameter.
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="value">The value of the parameter.</param>
		/// <returns>The newly created GMOMakeShopParameter object.</returns>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_AddGMOMakeShopParameterValue/*' />
		public GMOMakeShopParameter Add(string name, object value)
		{
			GMOMakeShopParameter gmomakeshopParameter = new GMOMakeShopParameter(name, value);
			Add((object)gmomakeshopParameter);
			return gmomakeshopParameter;
		}

		/// <summary>
		/// Creates a new instance of a GMOMakeShopParameter object.
		/// This method enables type-safety.
		/// This method requires the user to understand the aliasing and ordinal behavior of GMOMakeShop parameters.
		/// Several overloads exist for constructing the GMOMakeShopParameter.
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="value">The value of the parameter.</param>
		/// <returns>The newly created GMOMakeShopParameter object.</returns>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_AddGMOMakeShopParameterValue/*' />
		public GMOMakeShopParameter AddWithValue(string name, object value)
		{
			// This behaves the same as Add(string, object). It exists for callers that use the
			// common AddWithValue name.
			GMOMakeShopParameter gmomakeshopParameter = new GMOMakeShopParameter(name, value);
			Add((object)gmomakeshopParameter);
			return gmomakeshopParameter;
		}

		/// <summary>
		/// Creates a new instance of a GMOMakeShopParameter object.
		/// This method enables type-safety.
		/// This method requires the user to understand the aliasing and ordinal behavior of GMOMakeShop parameters.
		/// Several overloads exist for constructing the GMOMakeShopParameter.
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="dbType">One of the System.Data.DbType values.</param>
		/// <returns>The newly created GMOMakeShopParameter object.</returns>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_AddGMOMakeShopParameterDbType/*' />
		public GMOMakeShopParameter Add(string name, DbType dbType)
		{
			GMOMakeShopParameter gmomakeshopParameter = new GMOMakeShopParameter(name, dbType);
			Add((object)gmomakeshopParameter);
			return gmomakeshopParameter;
		}

		/// <summary>
		/// Creates a new instance of a GMOMakeShopParameter object.
		/// This method enables type-safety.
		/// This method requires the user to understand the aliasing and ordinal behavior of GMOMakeShop parameters.
		/// Several overloads exist for constructing the GMOMakeShopParameter.
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="dbType">One of the System.Data.DbType values.</param>
		/// <param name="size">The length of the parameter.</param>
		/// <returns>The newly created GMOMakeShopParameter object.</returns>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_AddGMOMakeShopParameterDbType/*' />
		public GMOMakeShopParameter Add(string name, DbType dbType, int size) 
		{
			GMOMakeShopParameter gmomakeshopParameter = new GMOMakeShopParameter(name, dbType, size);
			Add((object)gmomakeshopParameter);
			return gmomakeshopParameter;
		}

		/// <summary>
		/// Creates a new instance of a GMOMakeShopParameter object.
		/// This method enables type-safety.
		/// This method requires the user to understand the aliasing and ordinal behavior of GMOMakeShop parameters.
		/// Several overloads exist for constructing the GMOMakeShopParameter.
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="dbType">One of the System.Data.DbType values.</param>
		/// <param name="size">The length of the parameter.</param>
		/// <param name="sourceColumn">The name of the source column.</param>
		/// <returns>The newly created GMOMakeShopParameter object.</returns>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_AddGMOMakeShopParameterDbType/*' />
		public GMOMakeShopParameter Add(string name, DbType dbType, int size, string sourceColumn)
		{
			GMOMakeShopParameter gmomakeshopParameter = new GMOMakeShopParameter(name, dbType, size, sourceColumn);
			Add((object)gmomakeshopParameter);
			return gmomakeshopParameter;
		}

		/// <summary>
		/// Adds an array of items with the specified values into the GMOMakeShopParameterCollection.
		/// </summary>
		/// <param name="values">An array of values of type GMOMakeShopParameter.</param>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_AddRange/*' />
		public override void AddRange(Array values)
		{
			// Items are added one at a time. If one fails, whether from a cast or a duplicate
			// name, the items before it stay in the collection.
			foreach(GMOMakeShopParameter gmomakeshopParameter in values)
			{
				_parameters.Add(gmomakeshopParameter);
			}
		}

		/// <summary>
		/// Clears the collection of all parameters.
		/// </summary>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_Clear/*' />
		public override void Clear()
		{
			_parameters.Clear();
		}

		// case-sensitive
		/// <summary>
		/// Determines whether the specified parameter name is in this GMOMakeShopParameterCollection.
		/// </summary>
		/// <param name="value"></param>
		/// <returns>true if the collection contains the parameter; otherwise, false.</returns>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_Contains/*' />
		public override bool Contains(string value)
		{
			// The lookup is by key, so it is case-sensitive and matches the name the item held
			// when it was added.
			return _parameters.Contains(value);
		}
			
		/// <summary>
		/// Determines whether the specified GMOMakeShopParameter is in this GMOMakeShopParameterCollection.
		/// </summary> 
		/// <param name="value"></param>
		/// <returns>true if the collection contains the specified object; otherwise, false.</returns>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_Contains/*' />
		public override bool Contains(object value)
		{
			// The == operator on object compares references here, so a different instance with the
			// same name and value is not found.
			foreach(GMOMakeShopParameter item in _parameters)
			if(value == item)
			{
				return true;
			}
			return false;
		}
			
		/// <summary>
		/// Copies all the elements of the current GMOMakeShopParameterCollection to the specified one-dimensional System.Array starting at the specified destination Array index.
		/// </summary>
		/// <param name="array"></param>
		/// <param name="index">An Int32 that represents the index in the System.Array at which copying starts.</param>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_CopyTo/*' />
		public override void CopyTo(Array array, int index)
		{
			// Each parameter i is written to slot i+index of the target array. SetValue throws if
			// that slot falls outside the array.
			for(int i=0; i < Count && i < index+array.Length; i++)
			{
				array.SetValue(this[i], i+index);
			}

		}
			
		/// <summary>
		/// Exposes the System.Collections.IEnumerable..::.GetEnumerator() method, which 
		/// supports a simple iteration over a collection by a .NET Framework data provider.
		/// </summary>
		/// <returns></returns>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_GetEnumerator/*' />
		public override IEnumerator GetEnumerator()
		{
			return _parameters.GetEnumerator();
		}

		/// <summary>
		/// Gets the parameter with the specified name.
		/// </summary>
		/// <param name="parameterName"></param>
		/// <returns>The parameter with the specified name.</returns>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_GetParameter/*' />
		protected override DbParameter GetParameter(string parameterName)
		{
			// An unknown name throws KeyNotFoundException instead of returning null.
			return _parameters[parameterName];
		}

		/// <summary>
		/// Gets the GMOMakeShopParameter object at the specified index in the collection.
		/// </summary>
		/// <param name="index">The zero-based index of the parameter to retrieve.</param>
		/// <returns>The GMOMakeShopParameter object at the specified index in the collection.</returns>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_GetParameter/*' />
		protected override DbParameter GetParameter(int index)
		{
			return _parameters[index];
		}
		 
		/// <summary>
		/// Gets the location of the specified GMOMakeShopParameter with the specified name.
		/// </summary>
		/// <param name="parameterName">The case-sensitive name of the parameter to find.</param>
		/// <returns>The zero-based location of the specified GMOMakeShopParameter with the 
		/// specified case-sensitive name. Returns -1 when the object does not exist in the 
		/// GMOMakeShopParameterCollection.</returns>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_IndexOf/*' />
		public override int IndexOf(string parameterName)
		{
			for(int i=0; i < Count; i++)
			{
				// This is a linear, case-sensitive scan over the current names, unlike the keyed
				// lookup in Contains(string) and GetParameter(string).
				if(this[i].ParameterName == parameterName)
				{
					return i;
				}
			}

			// -1 is the not-found marker that RemoveAt(string) and SetParameter(string, ...) pass
			// on.
			return -1;
		}
		
		/// <summary>
		/// Gets the location of the specified GMOMakeShopParameter with the specified name.
		/// </summary>
		/// <param name="value"></param>
		/// <returns>The zero-based location of the specified GMOMakeShopParameter. 
		/// Returns -1 when the object does not exist in the GMOMakeShopParameterCollection.</returns>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_IndexOf/*' />
		public override int IndexOf(object value)
		{
			// The cast throws InvalidCastException for any other type. A null value searches for a
			// null item and returns -1.
			return _parameters.IndexOf((GMOMakeShopParameter) value);
		}

		/// <summary>
		/// Inserts the specified index of the GMOMakeShopParameter object with the specified name into the collection at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which value should be inserted.</param>
		/// <param name="value">A GMOMakeShopParameter object.</param>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_Insert/*' />
		public override void Insert(int index, object value)
		{
			// Inserting shifts the items at and after index up by one. A duplicate name throws
			// ArgumentException.
			_parameters.Insert(index, (GMOMakeShopParameter) value);
		}

		/// <summary>
		/// Removes the specified GMOMakeShopParameter from the collection.
		/// </summary>
		/// <param name="value"></param>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_Remove/*' />
		public override void Remove(object value)
		{
			// A parameter that is not present is ignored, because the result of Remove is
			// discarded.
			_parameters.Remove((GMOMakeShopParameter) value);
		}

		/// <summary>
		/// Removes the specified GMOMakeShopParameter from the collection using a particular index.
		/// </summary>
		/// <param name="parameterName">The name of the GMOMakeShopParameter object to retrieve.</param>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_RemoveAt/*' />
		public override void RemoveAt(string parameterName)
		{
			// An unknown name gives IndexOf a result of -1, and RemoveAt(-1) throws
			// ArgumentOutOfRangeException.
			_parameters.RemoveAt(IndexOf(parameterName));
		}
		
		/// <summary>
		/// Removes the specified GMOMakeShopParameter from the collection using a particular index.
		/// </summary>
		/// <param name="index">The zero-based index of the parameter.</param>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_RemoveAt/*' />
		public override void RemoveAt(int index)
		{
			_parameters.RemoveAt(index);
		}

		/// <summary>
		/// Sets the GMOMakeShopParameter object with the specified name to a new value.
		/// </summary>
		/// <param name="parameterName">The name of the parameter to retrieve.</param>
		/// <param name="value">The GMOMakeShopParameter used to set the parameter.</param>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_SetParameter/*' />
		protected override void SetParameter(string parameterName, DbParameter value)
		{
			// Removing the old item first frees its key, so the replacement may reuse the same
			// name without a duplicate-key error, and it goes back into the same position.
			int index = IndexOf(parameterName);
			if( index >= 0 )
				_parameters.RemoveAt( index );
			Insert(index, value);
		}

		/// <summary>
		/// Sets the GMOMakeShopParameter object at the specified index to a new value.
		/// </summary>
		/// <param name="index">The index where the parameter is located.</param>
		/// <param name="value">The GMOMakeShopParameter object used to set the parameter.</param>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_SetParameter/*' />
		protected override void SetParameter(int index, DbParameter value)
		{
			// Replacing an item by index also updates the keyed lookup, so a new name that clashes
			// with another item's name throws ArgumentException.
			_parameters[index] = (GMOMakeShopParameter)value;
		}
		#endregion

		#region Public Properties
					
		/// <summary>
		/// Gets a value indicating whether IDataParameterCollection has a fixed size.
		/// </summary>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_IsFixedSize/*' />
		/// <value></value>
		override public bool IsFixedSize 
		{
			// The collection can grow and shrink, so it reports neither a fixed size nor
			// read-only.
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating whether the IDataParameterCollection is read-only.
		/// </summary>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_IsReadOnly/*' />
		/// <value></value>
		override public bool IsReadOnly 
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating whether access to the GMOMakeShopParameterCollection is synchronized (thread-safe).
		/// </summary>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_IsSynchronized/*' />
		/// <value></value>
		override public bool IsSynchronized 
		{
			get { return false; }
		}

		/// <summary>
		/// Gets an object that can be used to synchronize access to the GMOMakeShopParameterCollection.
		/// </summary>
		/// <include file='RstiDocIncludes.xml' path='docs/ParameterCollections/ParameterCollMember_SyncRoot/*' />
		/// <value></value>
		override public object SyncRoot 
		{
			get { return null; }
		}
		#endregion        
		/// <summary>
		/// The key is taken from ParameterName at the moment an item is added. Renaming a parameter
		/// after it is in the collection does not update the stored key, so name lookups then use
		/// the old name.
		/// </summary>
		private sealed class MyCollection : KeyedCollection<string, GMOMakeShopParameter>
		{
			protected override string GetKeyForItem(GMOMakeShopParameter item)
			{
				// A null name is not added to the keyed dictionary, so such an item is reachable
				// only by index. Two items with the same non-null name make Add throw
				// ArgumentException.
				return item.ParameterName;
			}
		}
	}
}


namespace System.Data.CData.DrabeDex
{
	/// <summary>
	/// Represents a factory object for constructing GMOMakeShop base objects such as GMOMakeShopConnection.
	/// </summary>
	public class GMOMakeShopProviderFactory : ProviderFactoryBase, IServiceProvider
	{
		private static Type dbProviderServicesType;
		
		/// <summary>
		/// Gets an instance of the <see cref="T:System.Data.CData.GMOMakeShop.GMOMakeShopProviderFactory" />. 
		/// This can be used to retrieve strongly typed data objects.
		/// </summary>
		public static GMOMakeShopProviderFactory Instance;
		/// <summary>
		/// The static constructor runs before any member is first used, so Instance is never null
		/// when read through the class. The optional type is resolved once here. Passing false to
		/// Type.GetType makes a missing assembly yield null rather than an exception.
		/// </summary>
		static GMOMakeShopProviderFactory()
		{
			// Instance is public and writable, so other code can replace the factory that this
			// field returns.
			Instance = new GMOMakeShopProviderFactory();
			// look for the optional type - available in 2.0 and later runtimes
			dbProviderServicesType = Type.GetType("System.Data.Common.DbProviderServices, System.Data.Entity, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", false);
		}
		/// <summary>
		/// Creates a strongly-typed DbConnection object from the GMOMakeShop Data Provider.
		/// Use this when you want to connect to GMOMakeShop (e.g. as opposed to other data sources like SQL Server).
		/// </summary>
		/// <returns>A GMOMakeShopConnection object.</returns>
		public override DbConnection CreateConnection()
		{
			// Each Create method returns a new object on every call. No instance is cached or
			// shared.
			DbConnection conn = new GMOMakeShopConnection();
			return conn;
		}

		/// <summary>
		/// Creates a strongly-typed DbCommand object from the GMOMakeShop Data Provider.
		/// Use this when you want to execute a command against GMOMakeShop (e.g. as opposed 
		/// to other data sources like SQL Server).
		/// </summary>
		/// <returns>A GMOMakeShopCommand object.</returns>
		public override DbCommand CreateCommand()
		{
			DbCommand comm = new GMOMakeShopCommand();
			return comm;
		}
		
		/// <summary>
		/// Creates a strongly-typed DbConnectionStringBuilder object from the GMOMakeShop Data Provider.
		/// </summary>
		/// <returns>A GMOMakeShopConnectionStringBuilder object.</returns>
		public override DbConnectionStringBuilder CreateConnectionStringBuilder()
		{
			DbConnectionStringBuilder builder = new GMOMakeShopConnectionStringBuilder();
			return builder;
		}
		
		/// <summary>
		/// Creates a strongly-typed DbParameter object from the GMOMakeShop Data Provider.
		/// </summary>
		/// <returns>A GMOMakeShopParameter object.</returns>
		public override DbParameter CreateParameter()
		{
			DbParameter parm = new GMOMakeShopParameter();
			return parm;
		}
		/// <summary>
		/// Creates a strongly-typed DbDataAdapter object from the GMOMakeShop Data Provider.
		/// </summary>
		/// <returns>A GMOMakeShopDataAdapter object.</returns>
		public override DbDataAdapter CreateDataAdapter()
		{
			DbDataAdapter adapter = new GMOMakeShopDataAdapter();
			return adapter;
		}

		/// <summary>
		/// Creates a strongly-typed DbCommandBuilder object from the GMOMakeShop Data Provider.
		/// </summary>
		/// <returns>A GMOMakeShopCommandBuilder object.</returns>
		public override DbCommandBuilder CreateCommandBuilder() 
		{
			DbCommandBuilder builder = new GMOMakeShopCommandBuilder();
			return builder;
		}

		/// <summary>
		/// This method always throws a NotSupportedException.
		/// </summary>
		/// <returns>Throws a NotSupportedException.</returns>
		public override DbDataSourceEnumerator CreateDataSourceEnumerator()
		{
			// Data source enumeration is not offered by this factory, so callers must handle
			// NotSupportedException.
			throw new NotSupportedException();
		}

		/// <summary>
		/// This method always throws a NotSupportedException.
		/// </summary>
		/// <returns>Throws a NotSupportedException.</returns>
		public override System.Security.CodeAccessPermission CreatePermission(System.Security.Permissions.PermissionState state)
		{
			// Code-access permissions are not offered by this factory, so callers must handle
			// NotSupportedException.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Return database schema and build information about the Provider.
		/// </summary>
		/// <param name="platform">The runtime platform used by Provider.</param>
		/// <returns>Database schema and build information.</returns>
		public static Dictionary<string, string> GetInformation(string platform) {
			// Each key is added once to a new dictionary, so Add cannot throw for a duplicate.
			// Values come straight from the metadata settings, and the platform argument is not
			// used.
			Dictionary<string, string> buildInformation = new Dictionary<string, string>();	
			buildInformation.Add("Product", ProviderMetadata.GetSetting("Product"));
			buildInformation.Add("Version", ProviderMetadata.GetSetting("Version"));
			buildInformation.Add("Datasource", ProviderMetadata.GetSetting("Datasource"));
			buildInformation.Add("NodeId", ProviderMetadata.GetSetting("NodeId"));
			buildInformation.Add("HelpURL", ProviderMetadata.GetSetting("HelpURL"));
			buildInformation.Add("License", ProviderMetadata.GetSetting("License"));
			buildInformation.Add("Location", ProviderMetadata.GetSetting("Location"));
			buildInformation.Add("Environment", ProviderMetadata.GetSetting("Environment"));
			buildInformation.Add("DataSyncVersion", ProviderMetadata.GetSetting("DataSyncVersion"));
			buildInformation.Add("DataSyncCategory", ProviderMetadata.GetSetting("DataSyncCategory"));
			buildInformation.Add("AppCfg", ProviderMetadata.GetSetting("AppCfg"));
			return buildInformation;
		}

		object IServiceProvider.GetService(Type serviceType)
		{
			// The lookup matches only the DbProviderServices type resolved in the static
			// constructor. If that type could not be loaded, the field is null, no request type
			// equals it, and every call falls through to return null.
			if(serviceType == dbProviderServicesType)
			{
				// Assembly.Load throws if the named assembly cannot be found. Only requests for
				// the provider-services type reach this call, so callers asking for any other
				// service never pay for the load or see that exception.
				System.Reflection.Assembly a = System.Reflection.Assembly.Load("System.Data.CData.GMOMakeShop.Entities, Version=19.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf");
				Type getProviderServicesType = a.GetType("System.Data.CData.GMOMakeShop.GMOMakeShopProviderServices");
				if (getProviderServicesType != null)
				{
					// The services object is read from a public static field named Instance
					// through reflection. No instance is passed to GetValue because the field is
					// static. Renaming that field in the loaded type makes this method return null
					// instead of failing.
					System.Reflection.FieldInfo instanceField = getProviderServicesType.GetField("Instance");
					if (instanceField != null)
					{
						return instanceField.GetValue(null);
					}
				}
				// Returns null when the type or its Instance field is missing, so an absent
				// services class looks the same as an unsupported request.
				return null;
			}
			
			return null;
		}
	}
}
