namespace Cylarel.Licensing.Mobile.ComponentModel
{
	using System;

	/// <summary>
	/// Base class from which an object can inherit to define the type of license provider to use for a component.
	/// </summary>
	/// <remarks>
	/// Inherit from this class in order to provide licensing services for your component.  Specify the type of provider to use for a specific type of component.
	/// </remarks>
	public sealed class LicenseProviderAttribute : Attribute 
	{
		private string m_sProviderName;
		private Type m_ProviderType;
		
		/// <summary>
		/// The default value for the license provider object.
		/// </summary>
		public static readonly LicenseProviderAttribute Default = new LicenseProviderAttribute();

		///<summary>
		/// Initializes a new instance of the LicenseProviderAttribute class.
		///</summary>
		public LicenseProviderAttribute() {}

		///<summary>
		/// Initializes a new instance of the LicenseProviderAttribute class and specifies a type name.
		///</summary>
		/// <param name="asProviderName"> The fully qualified type name of the license provider associated with the object.</param>
		public LicenseProviderAttribute(string asProviderName) : this() 
		{
			m_sProviderName = asProviderName;
		}

		///<summary>
		/// Initializes a new instance of the LicenseProviderAttribute class and specifies a type.
		///</summary>
		/// <param name="aoProviderType"> The  type of the license provider associated with the object.</param>
		public LicenseProviderAttribute(Type aoProviderType) : this() 
		{
			m_ProviderType = aoProviderType;
		}

		///<summary>
		/// Gets the type of the license provider used for a specific type of component.
		///</summary>
		public Type LicenseProvider 
		{
			get 
			{
				// The name is resolved only while no type is cached. Type.GetType returns null for
				// an unknown name, so a failed lookup is repeated on every read.
				if (m_ProviderType == null && !string.IsNullOrEmpty(m_sProviderName))
				{
					m_ProviderType = Type.GetType(m_sProviderName);
				}
				return m_ProviderType;
			}
		}

		/// <summary>
		/// Gets the unique identifier for this attribute.
		/// </summary>
		public object TypeId 
		{
			get 
			{
				// The string form given to the constructor takes precedence over the type's
				// FullName. The same provider named by string and by Type can therefore yield
				// different ids.
				string sName = m_sProviderName;
				if (string.IsNullOrEmpty(sName) && m_ProviderType != null) 
				{
					sName = m_ProviderType.FullName;
				}
				// Attributes naming the same provider produce equal ids. With neither name nor
				// type set, the id is just this class's full name.
				return typeof(LicenseProviderAttribute).FullName + sName;
			}
		}

	}
}
