/*
 * User-defined sensor that reads from a file and keeps both the name as given and a full path. The
 * FileName setter fills FileFullName only while FileFullName is empty. For example, "temp.txt" is
 * resolved with Path.GetFullPath against the current directory, and a FileFullName assigned later
 * replaces that value.
 */
using FanControl.Domain.Engine;
using FanControl.Serializable.Interfaces;
using System.IO;

namespace FanControl.Serializable;

public class SerializableFileSensor : SerializableCustomSensorConfig, IFileSensorConfig
{
    private string _fileName = default!;

    public string FileFullName { get; set; } = default!;

    public string FileName
    {
        get => _fileName;
        set
        {
            _fileName = value;
            if (string.IsNullOrEmpty(FileFullName))
            {
                FileFullName = Path.GetFullPath(value);
            }
        }
    }

    public override CustomSensorType Type => CustomSensorType.File;
}
