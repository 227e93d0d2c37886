using System;

namespace MonadTasks
{
    public class AutoDiscoveryStrings
    {
        // keys of the settings AutodiscoverRequest returns
        public const string MailBoxAliasName = "DisplayName";
        public const string PersonalizedMailBoxServerName = "EXCH.Server";
        public const string RpcAuthenticationMethod = "EXCH.AuthPackage";
        public const string RpcServerName = "EXPR.Server";
        public const string RpcHttpAuthenticationMethod = "EXPR.AuthPackage";
        public const string RpcProxyServerSSLFlag = "EXPR.SSL";
        public const string RpcProxyServerPrinicipleFlag = "EXPR.CertPrincipalName";

        // RPC proxy flags of a MAPI profile (PR_PROFILE_RPC_PROXY_SERVER_FLAGS)
        public const Int64 PRXF_ENABLED = 0x0001;
        public const Int64 PRXF_SSL = 0x0002;
        public const Int64 PRXF_IGNORE_SEC_WARNING = 0x0010;
    }
}
