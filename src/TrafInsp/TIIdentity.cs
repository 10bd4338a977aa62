using System;
using System.Web;

namespace TrafInsp
{
    /// <summary>
    /// The portal user of the current request: the one whom the gateway has authorized at the
    /// request's client address, anonymous when nobody is authorized there.
    /// </summary>
    public class TIIdentity
    {
        private const string ContextKey = "TrafInsp.TIIdentity";

        private readonly ITrafInspAdmin service;
        private readonly IPermissions permissions;

        public string TIServerName;
        public int ServerID;

        private TIIdentity(string address)
        {
            service = new TrafInspAdmin();
            permissions = service.GetAuthorizedUser(address);
            TIServerName = service.GetServerName();
            ServerID = service.GetServerID();
        }

        public static TIIdentity Current
        {
            get
            {
                HttpContext context = HttpContext.Current;
                TIIdentity identity = (TIIdentity)context.Items[ContextKey];
                if (identity == null)
                {
                    identity = new TIIdentity(context.Request.UserHostAddress);
                    context.Items[ContextKey] = identity;
                }
                return identity;
            }
        }

        public bool IsAuth
        {
            get { return permissions != null; }
        }

        public APIPermLevel PermLevel
        {
            get { return IsAuth ? permissions.PermLevel() : APIPermLevel.NINJA; }
        }

        /// <summary>
        /// True when the authorized account is a gateway user (it has a user GUID).
        /// </summary>
        public bool IsTIUser()
        {
            return IsAuth && !String.IsNullOrEmpty(permissions.TIUserGUID());
        }

        /// <summary>
        /// The rights of the authorized user; an anonymous visitor has none.
        /// </summary>
        public IPermissions Permissions()
        {
            if (!IsAuth)
                throw new UnauthorizedAccessException("Nobody is authorized at this address.");
            return permissions;
        }

        public ITrafInspAdmin TIService()
        {
            return service;
        }

        /// <summary>
        /// The gateway drops the authorization at the request's address; abandonSession also ends
        /// the ASP.NET session.
        /// </summary>
        public static void Logoff(bool abandonSession)
        {
            HttpContext context = HttpContext.Current;
            Current.service.Logoff(context.Request.UserHostAddress);
            context.Items.Remove(ContextKey);
            if (abandonSession && context.Session != null)
            {
                context.Session.Abandon();
            }
        }
    }
}
