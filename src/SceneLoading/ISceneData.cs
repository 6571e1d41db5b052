namespace TCG.SceneLoading
{
    /// <summary>
    /// Entry class for all data that can be passed to a <see cref="SceneEntryPoint"/>.
    /// </summary>
    public interface ISceneData {}
}
