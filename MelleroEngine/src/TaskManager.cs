/*
 * Runs a list of polled tasks: each task is a Func<bool> with an optional nickname, called on
 * every Update and dropped as soon as it returns false. Nicknames need not be unique, so lookup
 * takes the first match while counting and removal by name take all matches. Update guards the
 * list with taskListLock through a non-blocking TryEnter, while the push, clear and query methods
 * take no lock themselves; GetLockObject exposes that same lock to callers.
 */
using Mellero.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mellero.Engine
{
    public class TaskManager
    {
        public readonly object taskListLock = new object();
        /// <summary>
        /// Item1 is the nickname, an empty string for unnamed pushes, and Item2 is the task; list
        /// order is insertion order, which is the order Update calls them in.
        /// </summary>
        private List<Tuple<string, Func<bool>>> taskList = new List<Tuple<string, Func<bool>>>();

        /// <summary>
        /// 終了まで待たずにタスクを追加
        /// </summary>
        /// <param name="task"></param>
        public void PushTask(Func<bool> task)
        {
            // Unnamed tasks share the empty nickname, so ClearTask("") or HasTask("") act on every
            // one of them.
            taskList.Add(new Tuple<string, Func<bool>>("", task));
        }

        /// <summary>
        /// 名前を指定してタスクを削除
        /// </summary>
        /// <param name="nickname"></param>
        public void ClearTask(string nickname)
        {
            taskList.RemoveAll(x => x.Item1 == nickname);
        }

        /// <summary>
        /// タスクを指定してタスクを削除
        /// </summary>
        /// <param name="task"></param>
        public void ClearTask(Func<bool> task)
        {
            // Delegate equality needs the same method and target, so a separately written lambda
            // with identical code does not match.
            taskList.RemoveAll(x => x.Item2 == task);
        }

        /// <summary>
        /// 名前を指定してタスクを追加
        /// </summary>
        /// <param name="nickname"></param>
        /// <param name="task"></param>
        public void PushTask(string nickname, Func<bool> task)
        {
            taskList.Add(new Tuple<string, Func<bool>>(nickname, task));
        }

        /// <summary>
        /// 指定したnicknameのタスクがあるかどうか
        /// </summary>
        /// <param name="nickname"></param>
        /// <returns></returns>
        public bool HasTask(string nickname)
        {
            return taskList.Exists(x => x.Item1 == nickname);
        }

        /// <summary>
        /// 指定したタスクがあるかどうか
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public bool HasTask(Func<bool> task)
        {
            return taskList.Exists(x => x.Item2 == task);
        }

        /// <summary>
        /// 指定したnicknameのタスクを取得
        /// </summary>
        /// <param name="nickname"></param>
        /// <returns></returns>
        public Func<bool> GetTask(string nickname)
        {
            try
            {

                // Returns the first matching task in insertion order; the catch logs the nickname
                // and rethrows the InvalidOperationException unchanged.
                return taskList.FirstOrDefault(x => x.Item1 == nickname).Item2;
            }
            catch (InvalidOperationException)
            {

                Logger.Put("Exception in getTask : " + nickname);
                throw;
            }
        }

        /// <summary>
        /// Get count of task
        /// </summary>
        /// <param name="nickname"></param>
        /// <returns></returns>
        public int GetTaskCount(string nickname)
        {
            return taskList.Count(x => x.Item1 == nickname);
        }

        /// <summary>
        /// 全タスクを終了
        /// </summary>
        public void Clear()
        {
            taskList.Clear();
        }

        /// <summary>
        /// タスクを更新
        /// </summary>
        public void Update()
        {
            bool isLock = false;
            try
            {
                // TryEnter does not wait: if another thread holds taskListLock, this Update calls
                // no task, and all of them wait for the next call.
                System.Threading.Monitor.TryEnter(taskListLock, ref isLock);

                if (isLock)
                {
                    // Iterates a snapshot so tasks can be removed mid-loop; a task pushed by a
                    // running task is first called on the next Update, and one cleared mid-loop is
                    // still called this time if the snapshot holds it.
                    foreach (var task in new List<Tuple<string, Func<bool>>>(taskList))
                    {
                        Func<bool> func = task.Item2;
                        // A true return keeps the task for the next Update, and false removes it.
                        if (!func())
                        {
                            taskList.Remove(task);
                        }
                    }
                }
            }
            finally
            {
                // Exits only when TryEnter succeeded, since exiting a Monitor that is not held
                // throws.
                if (isLock)
                {
                    System.Threading.Monitor.Exit(taskListLock);
                }
            }
        }

        public object GetLockObject()
        {
            return taskListLock;
        }
    }
}
