using System;
using System.IO;
using ProtoBuf.Meta;

/// <summary>
/// Reads and writes the ProtoBufClientData contracts (the stage data files) through protobuf-net's
/// type model.
/// </summary>
public class ProtoBufClientData_Compiler
{
    private readonly TypeModel m_model = RuntimeTypeModel.Default;

    public object Deserialize(Stream source, object value, Type type)
    {
        return m_model.Deserialize(source, value, type);
    }

    public void Serialize(Stream dest, object value)
    {
        m_model.Serialize(dest, value);
    }
}
