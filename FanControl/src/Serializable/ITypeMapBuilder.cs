/*
 * Fluent builder registering concrete subtypes of TAbstract that have parameterless constructors
 * into a TypeMap.
 */
namespace FanControl.Serializable;

public interface ITypeMapBuilder<TAbstract>
{
    ITypeMapBuilder<TAbstract> AddType<TReal>() where TReal : TAbstract, new();

    TypeMap<TAbstract> Build();
}
