namespace Edison.CommonTypes
{
    // En månad som Edison numrerar den (REKAR.Start_man). Som text är den namnet på årets mapp under företagsmappen.
    public class Manad
    {
        private readonly int _manad;

        public Manad(int manad)
        {
            _manad = manad;
        }

        public int ToInt()
        {
            return _manad;
        }

        /// <summary>
        /// Plain decimal digits without padding: new Manad(2401) gives "2401".
        /// </summary>
        public override string ToString()
        {
            return _manad.ToString();
        }
    }
}
