/*
 * Extension helpers for JSON byte serialization with optional GZip, for finding the member named
 * in a lambda (used by NotifyPropertyChanged.Notify), for a null-or-empty sequence check and for
 * reversible password encryption. The compressed pair is layered on the plain pair, so each reader
 * accepts only its own writer's output. Both password methods share one AES key and IV, computed
 * once from fixed texts when the class is first used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace SelsaRen.Monitor.Shared.DotNet
{
    public static class Extensions
    {
        /// <summary>
        /// A SHA-256 digest is 32 bytes, so AES runs with a 256-bit key.
        /// </summary>
        private static readonly byte[] s_passwordKey = Hash(SHA256.Create(), "SelsaRen.Monitor.Shared.PasswordKey");
        /// <summary>
        /// An MD5 digest is 16 bytes, which matches the AES block size that the IV needs. Because
        /// the key and IV are both fixed, encryption is deterministic.
        /// </summary>
        private static readonly byte[] s_passwordIV = Hash(MD5.Create(), "SelsaRen.Monitor.Shared.PasswordIV");

        /// <summary>
        /// The object as UTF-8 JSON (Json.NET).
        /// </summary>
        public static byte[] Serialize<T>(this T obj)
        {
            // No serializer settings are passed, so Json.NET defaults apply when writing and when
            // reading.
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj));
        }

        /// <summary>
        /// Reads bytes written by Serialize; null gives default(T).
        /// </summary>
        public static T Deserialize<T>(this byte[] data)
        {
            if (data == null)
            {
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data));
        }

        /// <summary>
        /// The object as UTF-8 JSON (Json.NET), GZip-compressed.
        /// </summary>
        public static byte[] SerializeCompress<T>(this T obj)
        {
            byte[] json = obj.Serialize();
            using (var output = new MemoryStream())
            {
                // The GZip stream must be disposed before ToArray so that its final block and
                // footer reach the MemoryStream. ToArray still works after the MemoryStream has
                // been closed.
                using (var zip = new GZipStream(output, CompressionMode.Compress))
                {
                    zip.Write(json, 0, json.Length);
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// Reads bytes written by SerializeCompress; null gives default(T).
        /// </summary>
        public static T DeserializeCompress<T>(this byte[] data)
        {
            if (data == null)
            {
                return default(T);
            }
            using (var input = new MemoryStream(data))
            using (var zip = new GZipStream(input, CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                // The decompressed length is not known in advance, so the whole stream is copied
                // into a growing buffer before the JSON is parsed.
                zip.CopyTo(output);
                return output.ToArray().Deserialize<T>();
            }
        }

        /// <summary>
        /// Member accessed by an expression such as () => Name.
        /// </summary>
        public static MemberInfo GetMemberInfo(this Expression expression)
        {
            var lambda = expression as LambdaExpression;
            Expression body = lambda != null ? lambda.Body : expression;
            // When a value-type member is boxed to object, for example () => Count as
            // Expression<Func<object>>, it arrives wrapped in a Convert node. Unwrapping that node
            // reaches the member access.
            var unary = body as UnaryExpression;
            if (unary != null)
            {
                body = unary.Operand;
            }
            var member = body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression does not access a member.", "expression");
            }
            return member.Member;
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            // Any() stops at the first element, so a long or lazy sequence is not fully
            // enumerated.
            return source == null || !source.Any();
        }

        /// <summary>
        /// Encrypts a password for storage (AES, Base64). The same text always gives the same
        /// result, so stored passwords can be compared encrypted. Null stays null.
        /// </summary>
        public static string EncryptPassword(this string plain)
        {
            if (plain == null)
            {
                return null;
            }
            // Each call uses a new Aes instance with the shared key and IV and the default CBC
            // mode with PKCS7 padding. The same password therefore always gives the same Base64
            // text.
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(s_passwordKey, s_passwordIV))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(plain);
                // Padding rounds the output up to 16-byte blocks. For example, a 5-byte password
                // gives 16 bytes, which is 24 Base64 characters, and an empty string still yields
                // one block.
                return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        /// <summary>
        /// Reverses EncryptPassword. Null stays null.
        /// </summary>
        public static string DecryptPassword(this string encrypted)
        {
            if (encrypted == null)
            {
                return null;
            }
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(s_passwordKey, s_passwordIV))
            {
                // Input that is not Base64 throws FormatException. Ciphertext made with another
                // key is likely to fail the padding check with a CryptographicException.
                byte[] bytes = Convert.FromBase64String(encrypted);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        /// <summary>
        /// Disposes the algorithm it is given, so each caller passes a fresh instance, as both
        /// field initializers do.
        /// </summary>
        private static byte[] Hash(HashAlgorithm algorithm, string text)
        {
            using (algorithm)
            {
                return algorithm.ComputeHash(Encoding.UTF8.GetBytes(text));
            }
        }
    }
}
