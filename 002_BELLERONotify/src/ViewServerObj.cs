namespace BELLERO.Notify {
    /// <summary>
    /// Host name and state of a view server; state is kept as a raw int.
    /// </summary>
    public class ViewServerObj {
        public string hostname;
        public int state;
    }
}
