using System.Runtime.Serialization;

namespace Common.XorMembers
{
    /// <summary>
    /// An int kept XOR-masked with a key, so it never sits in memory as it reads.
    /// </summary>
    [DataContract]
    public class XorInt
    {
        [DataMember]
        private int masked;

        [DataMember]
        private int key;

        public XorInt(int value, int key)
        {
            this.key = key;
            Value = value;
        }

        public int Value
        {
            get { return masked ^ key; }
            set { masked = value ^ key; }
        }
    }
}
