/*
 * RSA public keys, as XML key values, that license signatures are verified against.
 */
namespace LORLETIA.ProjectAssistant.Infrastructure.Licensing
{
    // Chaves publicas confiaveis embutidas na DLL do add-in.
    internal static class LicensePublicKeys
    {
        private const string Key2D51C6EAA9BD =
            "<RSAKeyValue>" +
            "<Modulus>zGS7Bk1+vVch2uOe5Uu4DncIkDhSBAMT6NeF4S+1aT1bzeLFa48kQLiU/tW4aDAQYjW8rNX4btX4Xuj4" +
            "y9o35x+Gq0XgFjlmuBJ8xKCGzo1hyXupve/4sMp6MufEaohUZAouru/M9DdL8VGDyCJe/wattyql8XVv8U1f02dAgqfaYo/V" +
            "PA2b2moe0iSnRV3hM1x+5gp0UbUpfkxBLUZKFpwbwAYrAjS9NvEandxkF9Xgj9dx/dWkUIPtiBmUzOFxpOKqHVAodI3avffE" +
            "GZKhre7xCHr7iuEls2S5P2KLzkzsbY5H2ryCWWmu7nHAyQvkgxeJnhNGMjRcDZXpKsP4lQ==" +
            "</Modulus><Exponent>AQAB</Exponent>" +
            "</RSAKeyValue>";

        /// <summary>
        /// LicenseService hands this array to Decode; a key's licenses are accepted only while it
        /// is listed, and removed ones report UnknownKey.
        /// </summary>
        public static readonly string[] All = new string[]
        {
            Key2D51C6EAA9BD
        };
    }
}
