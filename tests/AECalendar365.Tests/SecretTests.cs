/*
 * Checks that Encrypt changes a secret and that Decrypt with the same key gives it back.
 */
using TalbeLix;
using Xunit;

public class SecretTests
{
    [Fact]
    public void ClientSecretIsStoredEncryptedAndReadBack()
    {
        AECalendar365 part = new AECalendar365();
        string stored = part.Encrypt("demo-secret", "some key");
        Assert.NotEqual("demo-secret", stored);
        Assert.Equal("demo-secret", part.Decrypt(stored, "some key"));
    }
}
