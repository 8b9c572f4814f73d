// Stand-in for the embedded database engine's column type enum (VistaDB); shared by the ADO.NET and table API parts.
namespace VistaDB
{
    public enum VistaDBType
    {
        BigInt,
        Bit,
        NVarChar,
        UniqueIdentifier,
        Int,
        DateTime,
        VarBinary
    }
}
