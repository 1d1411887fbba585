/*
 * Declares an interface of four generic write methods. Each takes a value and a string naming its
 * target, and returns an int.
 */
namespace EMUtils
{
    public interface IEMPLCCon
    {
        int WriteAnyPLCValue<T>(T value, string strNodeIDFullName);
        int WritePlcPinVariable<T>(T value, string PinName);
        int WritePlcGlobalVariable<T>(T value, string globalVal);
        int WritePlcResource0Variable<T>(T value, string globalVal);
    }
}
