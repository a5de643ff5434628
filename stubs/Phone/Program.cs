// The phone's start: runs CallingCardApp on the platform stand-in and reads typed input until it
// ends. Options: --theme light (dark otherwise), --contacts FILE (the contact store).
using System;
using System.Reflection;
using WindowsPhone;

namespace Phone
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool light = false;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--theme")
                {
                    light = args[i + 1] == "light";
                }
                else if (args[i] == "--contacts")
                {
                    PhoneHost.ContactsFile = args[i + 1];
                }
            }
            return PhoneHost.Run(Assembly.Load("CallingCardApp"), light, Console.In);
        }
    }
}
