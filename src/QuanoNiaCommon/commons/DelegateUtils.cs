namespace com.quadaro.commons
{
    public static class DelegateUtils
    {
        public delegate void NoParameter();
    }
}
