/*
 * Callback signature that receives a Task together with an Exception.
 */
using System;

namespace SharedCore
{
    public delegate void TaskExceptionCallback(Task value, Exception e);
}
