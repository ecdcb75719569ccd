/*
 * Contract for maps that read a data object from bytes with DoMapping and write it back with
 * DoUnMapping.
 */
using System;

namespace taltaTro.Hurricane.InterOp.Marshalling
{
    public interface IMarshalMap<TDataObject>
    {
        Type DataObjectType { get; }

        long Configure(TDataObject instance, int length, long startIndex, MarshallingOperation unMap);

        TDataObject DoMapping(byte[] data, ref long calculatedSize, long startIndex = 0);

        byte[] DoUnMapping(TDataObject dataObject);
    }
}
