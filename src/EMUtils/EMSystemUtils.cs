/*
 * Declares two enums. IntType numbers fifteen value kinds from zero, and MacType numbers three
 * network card kinds starting at one.
 */
namespace EMUtils
{
    public enum IntType
    {
        myBool = 0,
        myInt8,
        myInt16,
        myInt32,
        myInt64,
        myUInt8,
        myUInt16,
        myUInt32,
        myUInt64,
        myS8,
        myS16,
        myS32,
        myS64,
        myFloat,
        myDouble,
    }
    /// <summary>
    /// No member has the value 0, so default(MacType) is not one of the named values.
    /// </summary>
    public enum MacType
    {
        WiredCard=1,
        WirelessCard=2,
        VirtualCard=3,
    }
}
