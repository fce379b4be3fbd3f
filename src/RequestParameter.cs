/*
 * Value type holding one parameter's name and text value, as Request stores and formats them.
 */
namespace Elmerio.BTSyncLib
{
    public struct RequestParameter
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public RequestParameter(string name, string value)
            : this()
        {
            Name = name;
            Value = value;
        }
    }
}
