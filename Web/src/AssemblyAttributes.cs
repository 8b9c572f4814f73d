using System;
using System.Reflection;

/// <summary>
/// Holds the company url of the assembly.
/// </summary>
[Obfuscation(Exclude = true, ApplyToMembers = true)]
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
internal sealed class AssemblyCompanyUrlAttribute : Attribute
{
    /// <summary>
    /// Set once by the constructor and read back through CompanyUrl. The value is kept exactly as
    /// given, with no check.
    /// </summary>
    private string _url;

    public AssemblyCompanyUrlAttribute(string url)
    {
        _url = url;
    }

    /// <summary>
    /// Gets the company url.
    /// </summary>
    public string CompanyUrl
    {
        get { return _url; }
    }
}

/// <summary>
/// Holds the company email of the assembly.
/// </summary>
[Obfuscation(Exclude = true, ApplyToMembers = true)]
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
internal sealed class AssemblyCompanyEmailAttribute : Attribute
{
    /// <summary>
    /// Set once by the constructor and read back through CompanyEmail, unchanged.
    /// </summary>
    private string _email;

    public AssemblyCompanyEmailAttribute(string email)
    {
        _email = email;
    }

    /// <summary>
    /// Gets the company email.
    /// </summary>
    public string CompanyEmail
    {
        get { return _email; }
    }
}

/// <summary>
/// Names a factory class of the assembly.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
[Obfuscation(Exclude = true, ApplyToMembers = true)]
internal sealed class FactoryClassAttribute : Attribute
{
    /// <summary>
    /// Applied at assembly level and allowed more than once, so one assembly can name several
    /// factory classes, each under its own name.
    /// </summary>
    private string   _className;
    private string   _name;
    private string[] _names;

    /// <summary>
    /// The class's short name becomes the factory name, and there are no alternate names. classType
    /// must not be null, since its names are read here.
    /// </summary>
    public FactoryClassAttribute(Type classType)
    {
        _className = classType.FullName;
        _name      = classType.Name;
        _names     = new string[0];
    }

    public FactoryClassAttribute(Type classType, string name)
    {
        _className = classType.FullName;
        _name      = name;
        _names     = new string[0];
    }

    /// <summary>
    /// When the caller passes no alternate names, C# supplies an empty array, as the other
    /// constructors do.
    /// </summary>
    public FactoryClassAttribute(Type classType, string name, params string[] alternateNames)
    {
        _className = classType.FullName;
        _name      = name;
        _names     = alternateNames;
    }

    /// <summary>
    /// Gets the full name of the class.
    /// </summary>
    public string ClassName
    {
        get { return _className; }
    }

    /// <summary>
    /// Gets the factory name.
    /// </summary>
    public string Name
    {
        get { return _name; }
    }

    /// <summary>
    /// Gets the alternate factory names.
    /// </summary>
    public string[] AlternateNames
    {
        get { return _names; }
    }
}

/// <summary>
/// Names a connection string of the assembly.
/// </summary>
[Obfuscation(Exclude = true, ApplyToMembers = true)]
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
internal sealed class ConnectionStringAttribute : Attribute
{
    /// <summary>
    /// Also allowed more than once per assembly, so each connection string needs its own attribute.
    /// The value is stored as given.
    /// </summary>
    private string   _name;
    private string   _value;
    private string[] _names;

    public ConnectionStringAttribute(string name, string value)
    {
        _name  = name;
        _value = value;
        _names = new string[0];
    }

    public ConnectionStringAttribute(string name, string value, params string[] alternateNames)
    {
        _name  = name;
        _value = value;
        _names = alternateNames;
    }

    /// <summary>
    /// Gets the connection string name.
    /// </summary>
    public string Name
    {
        get { return _name; }
    }

    /// <summary>
    /// Gets the connection string value.
    /// </summary>
    public string Value
    {
        get { return _value; }
    }

    /// <summary>
    /// Gets the alternate connection string names.
    /// </summary>
    public string[] AlternateNames
    {
        get { return _names; }
    }
}
