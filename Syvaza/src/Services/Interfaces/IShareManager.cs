/*
 * Shares a project and takes a callback alongside the returned Task.
 */
using System;
using System.Threading.Tasks;
using Syvaza.Data;

namespace Syvaza.Services.Interfaces
{
    public interface IShareManager
    {
        Task Share(Project p, Action completionHandler);
    }
}
