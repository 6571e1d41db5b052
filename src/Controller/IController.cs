/*
 * Common shape of the controllers RootController creates: each can be torn down with Delete.
 */
namespace TCG.Controller
{
    public interface IController
    {
        void Delete();
    }
}
