// Stand-in for System.Security.Cryptography.ECDsa, with just the members that src/LicenseManager.cs calls:
// net48 has no ImportSubjectPublicKeyInfo, and Mono throws from ECDsa.Create(). The work is handed to
// BouncyCastle: it reads the SubjectPublicKeyInfo and verifies ECDSA signatures in the IEEE P1363 form (r‖s).
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;

namespace ZhuBaoTool;

/// <summary>ECDSA 验签（见文件头）。</summary>
internal sealed class ECDsa : IDisposable
{
    private AsymmetricKeyParameter? _publicKey;

    public static ECDsa Create() => new();

    public void ImportSubjectPublicKeyInfo(byte[] source, out int bytesRead)
    {
        var info = SubjectPublicKeyInfo.GetInstance(Asn1Object.FromByteArray(source));
        _publicKey = PublicKeyFactory.CreateKey(info);
        bytesRead = info.GetEncoded().Length;
    }

    public bool VerifyData(byte[] data, byte[] signature, HashAlgorithmName hashAlgorithm)
    {
        ISigner signer = SignerUtilities.GetSigner(hashAlgorithm.Name + "withPLAIN-ECDSA");
        signer.Init(false, _publicKey!);
        signer.BlockUpdate(data, 0, data.Length);
        return signer.VerifySignature(signature);
    }

    public void Dispose()
    {
    }
}
