namespace LanroLin
{
    /// <summary>
    /// A shopper's account. A null Username marks a guest; Msg carries the server's message when a
    /// login or registration did not return a user.
    /// </summary>
    public class User
    {
        public User()
        {
        }

        public User(string msg)
        {
            Msg = msg;
        }

        public string ID { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
        public string Organization { get; set; }
        public string Msg { get; set; }
    }
}
