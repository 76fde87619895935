namespace SonicDash.Constants
{
    public class SpriteDefines
    {
        /// <summary>
        /// Durable sprites stay in the inventory and level up; consumable sprites are used up by
        /// the run they are taken on.
        /// </summary>
        public enum SpriteType
        {
            Durable,
            Consumable,
        }
    }
}
