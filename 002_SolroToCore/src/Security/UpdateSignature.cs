using System.Security.Cryptography;

namespace SolroTo.Core.Security;

/// <summary>
/// Assinatura destacada RSA-PSS-SHA256 do update oficial. A chave pública
/// abaixo é embarcada.
/// </summary>
public static class UpdateSignature
{
    public const string PublicKeyPem = """
-----BEGIN PUBLIC KEY-----
MIIBojANBgkqhkiG9w0BAQEFAAOCAY8AMIIBigKCAYEAwJ5wtS0ZR+U2VpxjZb6r
wZ7w5SSpgM5Yo+jStlozIdkKkztdSJYe+rVMhui+RzHZUTva2ZqLTqdbqWJA9L9g
5FuCgdmWLjzVEcZ/2k8TpGoT0jUz0RopDBAl+LjAqXPmC8NS0jJr5OFTw1xfp4Wc
KuvXdi6E+EalcU8TnScryqAQO39rM5hqwpsoeA5tujvPHmfhpam3fNyPQYN69nCf
TrsezECsNsj5SX+LHqm2CQsuaRVVzDzotDHENOJ5vFZ1jXnPYm6r4/ZM+kK/6E8p
fFCMBb0z1jYPx/KuZJIY7sLSKiIMcQmTQ6AM3XXgLqo4q3JBrmOFBk2eCasaHgw4
DQ5APqKa9xYOF14He7AIM3oNK476svfZ2sVqfwguCrk+yQ8K8RpBR74zAgDSuTNr
yASHds63HrA+yAdtWtjd0iLadE+0yjz/JVKKBL1ylJENCawL5CrbaGsIw5M3dx9T
lamvVbqUIhBM1MJLf7M1l5tFMuabzjL07Be5vLuztQONAgMBAAE=
-----END PUBLIC KEY-----
""";

    /// <summary>
    /// Assina os bytes (RSA-PSS-SHA256) com a chave privada PEM e devolve o
    /// código Base64 da assinatura.
    /// </summary>
    public static string Sign(byte[] data, string privateKeyPem)
    {
        // A malformed private key makes ImportFromPem throw here; Sign does not catch it.
        using var rsa = RSA.Create();
        rsa.ImportFromPem(privateKeyPem);
        return Convert.ToBase64String(
            rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pss));
    }

    /// <summary>
    /// True se <paramref name="signatureBase64"/> casa com os bytes exatos
    /// (PSS-SHA256).
    /// </summary>
    public static bool Verify(byte[] data, string signatureBase64, string publicKeyPem = PublicKeyPem)
    {
        // Callers get false, never an exception, for a bad key, bad Base64 or a wrong signature.
        try
        {
            using var rsa = RSA.Create();
            rsa.ImportFromPem(publicKeyPem);
            // Bad Base64 throws FormatException, caught below as false.
            var signature = Convert.FromBase64String(signatureBase64);
            // PSS must match on both sides: a signature made with PKCS#1 v1.5 or another hash
            // fails here.
            return rsa.VerifyData(data, signature,
                HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
        }
        catch (FormatException)
        {
            // Assinatura em Base64 mal formada.
            return false;
        }
        catch (CryptographicException)
        {
            // Qualquer falha do motor criptográfico na decodificação ou validação.
            return false;
        }
    }

    /// <summary>
    /// Uppercase hex, always 64 characters for SHA-256.
    /// </summary>
    public static string Sha256Hex(byte[] data) =>
        Convert.ToHexString(SHA256.HashData(data));
}
