/*
 * State of the map editor: the active level, its scans and links, the current edit mode, and a
 * root scan used for linking across levels.
 */
using SkiaSharp;
using System.Collections.Generic;
using Syvaza.Data;

namespace Syvaza.Services
{
    public interface IMapService
    {
        bool MultiLevelLinkMode { get; }
        MapMode CurrentMode { get; }
        List<Data.Scan> ScanList { get; }
        List<Link> LinkList { get; }
        void SaveScan(Data.Scan scan);

        Level ActiveLevel { get; }
        void SetActiveLevel(int? id);

        Scan MultiLevelLinkRoot { get; set; }

        void SetMapMode(MapMode mode);

        void DeleteScan(int id);

        List<Link> GetLinkList();

        /// <summary>
        /// This overload returns the links for a single scan id rather than the whole list.
        /// </summary>
        List<Link> GetLinkList(int scanId);

        void ClearLinks(int scanId);

        void AddLink(Scan scan1, Scan scan2);

        void SaveLink(Link link);
    }
}
