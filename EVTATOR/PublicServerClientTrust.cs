using UnityEngine;

namespace EVTATOR
{
    /// <summary>Public CA trust asset; its PEM is part of every client build, never a secret.</summary>
    [CreateAssetMenu(
        menuName = "EVTATOR/Networking/Public Server Client Trust",
        fileName = "PublicServerClientTrust")]
    public sealed class PublicServerClientTrust : ScriptableObject
    {
        /// <summary>
        /// This is stored as plain serialized text in the asset and ships with the build, so only
        /// public certificate text belongs here.
        /// </summary>
        [SerializeField]
        [TextArea(8, 24)]
        [Tooltip("Публичный PEM-сертификат центра сертификации тестового сервера. " +
                 "Попадает внутрь клиентской сборки и не является секретом.")]
        private string caCertificatePem;

        /// <summary>
        /// The default must match the name the test server certificate was issued for; changing one
        /// requires the other.
        /// </summary>
        [SerializeField]
        [Tooltip("Логическое DNS-имя из сертификата тестового сервера. " +
                 "Должно совпадать с именем при выпуске server certificate.")]
        private string serverName = "evtator-alpha";

        /// <summary>CA public key, not the authenticated server's private key.</summary>
        public string CaCertificatePem => caCertificatePem;

        public string ServerName => serverName;
    }
}
