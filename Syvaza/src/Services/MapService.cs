/*
 * Holds the map's view state (the active level, its scans and links, the edit mode and a pending
 * cross-level link root) and keeps subscribers up to date through MessagingCenter. Level messages
 * from elsewhere trigger SetActiveLevel, which reloads the level and rebroadcasts. Each scan or
 * link change writes through IRepository and then calls SendLinkAndScanListChanged, which reloads
 * both lists and sends LinkListChanged, then ScanListChanged. The cached ScanList and LinkList
 * hold data for the level that was active when they were loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syvaza.Data;
using Xamarin.Forms;

namespace Syvaza.Services
{
    public class MapService : IMapService
    {
        private readonly IRepository repository;

        public MapMode CurrentMode { get; private set; }
        public List<Scan> ScanList { get; private set; }
        public List<Link> LinkList { get; private set; }
        public Level ActiveLevel { get; private set; }
        public Scan MultiLevelLinkRoot { get; set; }

        /// <summary>
        /// True only while a link is being started from a scan on a level other than the one shown,
        /// for example a root on level 3 while level 5 is active.
        /// </summary>
        public bool MultiLevelLinkMode => MultiLevelLinkRoot != null && MultiLevelLinkRoot.LevelId != ActiveLevel?.Id;

        public MapService(IRepository repository)
        {
            this.repository = repository;

            MessagingCenter.Subscribe<object, object>(this, MessageId.LevelListChanged, OnLevelListUpdated);
            MessagingCenter.Subscribe<object, object>(this, MessageId.LevelUpdated, OnLevelUpdated);
        }

        void OnLevelUpdated(object ob, object args)
        {
            SetActiveLevel(ActiveLevel?.Id);
        }

        private void OnLevelListUpdated(object ob, object args)
        {
            var list = args as List<Level>;
            // If the active floor was deleted, it falls back to the first remaining floor, or to
            // none when no floor is left. This assumes the list is really a List<Level>.
            if(ActiveLevel != null && !list.Any(l => l.Id.Equals(ActiveLevel.Id)))
                SetActiveLevel(list.FirstOrDefault()?.Id);

            // Reloads whatever level is now active, so the broadcast lists reflect the change.
            SetActiveLevel(ActiveLevel?.Id);
        }

        public void SetActiveLevel(int? id)
        {
            // Clearing the state sends no messages, so subscribers keep their last lists until the
            // next change.
            if (id == null)
            {
                CurrentMode = MapMode.Default;
                ScanList = null;
                LinkList = null;
                ActiveLevel = null;
                return;
            }

            ActiveLevel = id.HasValue ? repository.GetLevel(id.Value) : null;

            MessagingCenter.Send<object, object>(this, MessageId.ActiveLevelChanged, ActiveLevel);
            SendLinkAndScanListChanged();
            SendLinkAndScanListChanged();
        }

        public void SaveScan(Scan scan)
        {
            // Requires an active level; the scan is filed under it, overwriting any LevelId it
            // had.
            scan.LevelId = ActiveLevel.Id.Value;
            repository.SaveScan(scan);
            SendLinkAndScanListChanged();
        }

        public void DeleteScan(int id)
        {
            repository.DeleteScan(id);
            SendLinkAndScanListChanged();
        }

        public List<Scan> GetScanList(string type = null)
        {
            if (ActiveLevel == null)
                return new List<Scan>();

            return repository.GetScans(ActiveLevel.Id.Value , type );
        }

        public void SetMapMode(MapMode mode)
        {
            // Leaving link mode abandons a pending link. If the user moved to another level to
            // pick its end, the root's level becomes active again before the root is cleared.
            if (mode != MapMode.Link && MultiLevelLinkRoot != null)
            {
                if (MultiLevelLinkMode)
                    SetActiveLevel(MultiLevelLinkRoot.LevelId);
                MultiLevelLinkRoot = null;
            }

            CurrentMode = mode;
            MessagingCenter.Send<object, object>(this, MessageId.MapModeChanged, mode);
        }

        public List<Link> GetLinkList()
        {
            var scans = GetScanList(Scan.ScanTypeId);
            var result = new List<Link>();
            foreach (var scan in scans)
            {
                result.AddRange(repository.GetLinks(scan.Id.Value));
            }

            // A link between two scans on this level is fetched once for each end, so duplicates
            // are dropped by Id, keeping the first.
            return result.GroupBy(l => l.Id).Select(grp => grp.First()).ToList();
        }

        public List<Link> GetLinkList(int scanId)
        {
            return repository.GetLinks(scanId);
        }

        public void SaveLink(Link link)
        {
            repository.SaveLink(link);
            SendLinkAndScanListChanged();
        }

        public void ClearLinks(int scanId)
        {
            var links = GetLinkList(scanId);
            foreach(var link in links)
            {
                repository.DeleteLink(link.Id.Value);
            }
            SendLinkAndScanListChanged();
        }

        public void AddLink(Scan scan1, Scan scan2)
        {
            repository.SaveLink(new Link()
            {
                StartScanId = scan1.Id.Value,
                EndScanId = scan2.Id.Value,
            });
            SendLinkAndScanListChanged();
        }

        private void SendLinkAndScanListChanged()
        {
            LinkList = GetLinkList();
            MessagingCenter.Send<object, object>(this, MessageId.LinkListChanged, LinkList);

            ScanList = GetScanList();
            MessagingCenter.Send<object, object>(this, MessageId.ScanListChanged, ScanList);
        }
    }
}
