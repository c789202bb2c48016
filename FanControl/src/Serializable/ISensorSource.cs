/*
 * Named sensor offered for selection, with nickname, non-nullable value and a hidden flag.
 */
namespace FanControl.Serializable;

public interface ISensorSource
{
    string Name { get; }
    string NickName { get; }
    float Value { get; }
    string Identifier { get; }

    bool IsHidden { get; }
}
