/*
 * Base for a share target that stores a user's OAuth credentials and checks whether they can be
 * used.
 */
namespace DorreTor.OAuth
{
    public abstract class ISend
    {
        protected UserOAuth mAuth;
		protected int mIcon;
        public abstract int SumMaxWordWithUrl(string url);
        public abstract string getIcon();
        public abstract string getKey();
        public void setOAuth(UserOAuth auth)
        {
            mAuth = auth;
        }
        /// <summary>
        /// True only when credentials are set and both access_token and openid are non-empty.
        /// </summary>
        public bool available()
        {
            return mAuth != null && !string.IsNullOrEmpty(mAuth.access_token) && !string.IsNullOrEmpty(mAuth.openid);
        }        
    }
}
