using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Galsanor.Meters
{
    /// <summary>
    /// Точка архива: значение, качество OPC HDA и время.
    /// </summary>
    [DataContract]
    [KnownType(typeof(string[]))]
    [KnownType(typeof(object[]))]
    [KnownType(typeof(int[]))]
    public class VQT
    {
        [DataMember]
        public object Value;

        [DataMember]
        public int Quality;

        [DataMember]
        public DateTime Timestamp;
    }

    /// <summary>
    /// Точки архива одного тега клиента.
    /// </summary>
    [DataContract]
    public class HistoricalSeries
    {
        [DataMember]
        public int ClientHandle;

        [DataMember]
        public List<VQT> Data;
    }
}
