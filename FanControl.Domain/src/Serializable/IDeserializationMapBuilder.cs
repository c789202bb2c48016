/*
 * Fluent builder that registers concrete TAbstract types, each with a parameterless constructor,
 * then builds the deserialization map.
 */
namespace FanControl.Serializable
{
    public interface IDeserializationMapBuilder<TAbstract>
    {
        IDeserializationMapBuilder<TAbstract> AddType<TReal>()
            where TReal : TAbstract, new();

        InterfaceDeserializationMap<TAbstract> Build();
    }
}
