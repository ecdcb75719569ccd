/*
 * Static entry points that create a new map of type TMap for each call and run it. GetInstance
 * reads a TDataObject from bytes and GetData writes one to bytes. TMap needs a public
 * parameterless constructor.
 */
using System;

namespace taltaTro.Hurricane.InterOp.Marshalling
{
    public class Marshaller
    {
        /// <summary>
        /// A new map instance is created on every call.
        /// </summary>
        public static TDataObject GetInstance<TMap, TDataObject>(byte[] data, long startIndex = 0) where TMap : MarshalMap<TDataObject>
        {
            long calculatedSize = 0;
            return GetInstance<TMap, TDataObject>(data, ref calculatedSize, startIndex);
        }

        /// <summary>
        /// calculatedSize receives the value returned by the map's Configure.
        /// </summary>
        public static TDataObject GetInstance<TMap, TDataObject>(byte[] data, ref long calculatedSize, long startIndex = 0) where TMap : MarshalMap<TDataObject>
        {
            return Activator.CreateInstance<TMap>().DoMapping(data, ref calculatedSize, startIndex);
        }

        public static byte[] GetData<TMap, TDataObject>(TDataObject dataObject) where TMap : MarshalMap<TDataObject>
        {
            return Activator.CreateInstance<TMap>().DoUnMapping(dataObject);
        }
    }
}
