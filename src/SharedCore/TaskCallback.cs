/*
 * Notification signature that receives a single Task and returns nothing.
 */
namespace SharedCore
{
    public delegate void TaskCallback(Task value);
}
