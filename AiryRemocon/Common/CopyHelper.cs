/*
 * Deep-copies any object by serializing it with BinaryFormatter into a memory stream and
 * deserializing it back, so the source type and every object it references must be marked
 * serializable.
 */
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;


namespace AiryRemocon.Common
{
    public static class CopyHelper
    {
        /// <summary>
        /// Deep Copy
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="src">copy source</param>
        /// <returns></returns>
        public static T DeepCopy<T>(this T src)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                //シリアル化してストリームに書き込む
                formatter.Serialize(stream, src);
                //ストリームから逆シリアル化して返す
                stream.Position = 0;
                // Writing left the stream at its end, hence the rewind to 0 just above; the result
                // is a new object graph of the same type.
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
