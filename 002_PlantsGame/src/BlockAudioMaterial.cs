/*
 * Integer codes for the sound material of a block, mostly assigned explicitly.
 */
namespace PlantsGame
{
    public enum BlockAudioMaterial
    {
        None,
        Appliance,
        Brick,
        Cloth,
        Concrete,
        Glass,
        Metal,
        Plastic,
        /// <summary>
        /// Rubber is 8, Wood 9 and PlasticSmall 10, then SignSmall 11 counts on to Massive 16.
        /// </summary>
        PlasticSmall = 10,
        Rubber = 8,
        Wood = 9,
        SignSmall = 11,
        SignLarge,
        MetalHeavy,
        Heavy,
        ConcreteHuge,
        Massive
    }
}
