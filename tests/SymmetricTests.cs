/*
 * Checks the key-text encryption of EncryptDecrypt, which reads StrData and StrKey and returns the
 * result text, or "Error" with a code in MessageCode.
 */
using Xunit;

namespace brideDex.Tests
{
    public class SymmetricTests
    {
        [Fact]
        public void TextEncryptedWithAKeyIsDecryptedWithTheSameKey()
        {
            EncryptDecrypt encrypt = new EncryptDecrypt { StrData = "Grüße, नमस्ते", StrKey = "key text" };
            string encrypted = encrypt.EncryptAnyDataSym();
            // The returned text differs from the input, and the same StrKey turns it back into the
            // original non-ASCII text.
            Assert.NotEqual(encrypt.StrData, encrypted);

            EncryptDecrypt decrypt = new EncryptDecrypt { StrData = encrypted, StrKey = "key text" };
            Assert.Equal("Grüße, नमस्ते", decrypt.DecryptAnyDataSym());
        }

        [Fact]
        public void EmptyDataOrKeyIsRefused()
        {
            EncryptDecrypt sym = new EncryptDecrypt { StrData = "", StrKey = "key text" };
            Assert.Equal("Error", sym.EncryptAnyDataSym());
            Assert.Equal("ED25", sym.MessageCode);
            Assert.Equal("Error", sym.DecryptAnyDataSym());
            Assert.Equal("ED27", sym.MessageCode);

            // An empty key gives ED26 in both directions, while empty data gives ED25 when
            // encrypting and ED27 when decrypting.
            sym.StrData = "text";
            sym.StrKey = "";
            Assert.Equal("Error", sym.EncryptAnyDataSym());
            Assert.Equal("ED26", sym.MessageCode);
            Assert.Equal("Error", sym.DecryptAnyDataSym());
            Assert.Equal("ED26", sym.MessageCode);
        }
    }
}
