/*
 * Internal contract to write configuration to a file path and read it back as a requested class
 * type.
 */
using FanControl.Serializable;


namespace FanControl.Domain.Interfaces
{
    internal interface IImportExportConfig
    {
        void Export(string fullPath);
        T Import<T>(string fullPath) where T : class;
    }
}
