// Stand-in for the maker's data library: only what the project calls.
namespace Concevis.Data.Common
{
    /// <summary>
    /// An Int32 value as the database holds it.
    /// </summary>
    public class CDbValueInt32
    {
        public CDbValueInt32(int value)
        {
            Value = value;
        }

        public int Value { get; private set; }
    }
}
