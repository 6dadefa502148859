namespace EVTATOR
{
    /// <summary>
    /// Authenticates an invite token against the current allowlist.
    /// </summary>
    public static class PublicServerInvitePolicy
    {
        /// <summary>
        /// A token on the allowlist is its own invite id. A missing allowlist or a token that
        /// is malformed or not listed is refused as Invalid and yields no invite id.
        /// </summary>
        public static bool TryAuthenticate(
            InviteAllowlistSnapshot allowlist,
            string token,
            out string inviteId,
            out PublicServerInviteResultCode result)
        {
            inviteId = null;
            if (allowlist == null || !PublicServerAccessToken.IsValid(token) || !allowlist.Contains(token))
            {
                result = PublicServerInviteResultCode.Invalid;
                return false;
            }

            inviteId = token;
            result = PublicServerInviteResultCode.Accepted;
            return true;
        }
    }
}
