/*
 * Declares a test on one Identifier that holds a value, a kind, and lower and upper bounds with
 * inclusive flags. Combine takes another test, and ToSelector turns the test back into an
 * ISelector.
 */
namespace IBM.XMS.Match
{
    public interface ISimpleTest
    {
        object Value { get; }

        int Kind { get; }

        System.ValueType Lower { get; }

        bool LowIncl { get; }

        ISelector[] Tests { get; }

        bool UpIncl { get; }

        System.ValueType Upper { get; }

        Identifier Identifier { get; }

        bool Combine(ISimpleTest other);

        ISelector ToSelector();
    }
}
