namespace ZenmeTec
{
    public class ProfileList
    {
        public int NbProfiles;
        public Profile[] Profiles;

        /// <summary>
        /// One customer profile; NoCard holds the card number as a string.
        /// </summary>
        public class Profile
        {
            public int Language { get; set; }
            public string Name { get; set; }
            public string Phone { get; set; }
            public string NoCard { get; set; }
            public ProfileStatusT Status { get; set; }
        }

        // Status d'un profile
        public enum ProfileStatusT : int
        {
            Undefined = 0,      // Valeur inexistante
            PendingActivation,  // Carte pas encore activé
            Starter,            // En activation
            Activated,          // Activé
            Closed,              // Fermé
            External            // usage externe
        }
    }
}
