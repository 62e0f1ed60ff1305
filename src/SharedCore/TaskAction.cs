/*
 * Per-step task callback that receives the task and a time delta and returns a bool.
 */
namespace SharedCore
{
    public delegate bool TaskAction(Task task, double dt);
}
