namespace PlantsGame.UI
{
    /// <summary>
    /// Named object whose opacity can be read and set through Alpha.
    /// </summary>
    interface IHasAlpha
    {
        string Name { get; }
        
        float Alpha { get; set; }
    }
}
