namespace RalsaFen.Scenes
{
    /// <summary>
    /// A scene action that also takes the mode's input; SceneManager forwards each button to the
    /// current action when it is one.
    /// </summary>
    public interface ISceneActionInput : ISceneAction, IModeInput
    {
    }
}
