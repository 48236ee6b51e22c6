// Stand-in for the portal server's object model, which can't be had here. It keeps one home area
// for each portal URL in memory for the life of the process, with only the members that SPS.cs calls.
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Portal.SiteData;
using Microsoft.SharePoint.Portal.Topology;

namespace Microsoft.SharePoint.Portal
{
	public class PortalContext
	{
		internal PortalSite Site;
	}

	public class PortalApplication
	{
		public static PortalContext GetContext(PortalSite site)
		{
			PortalContext context = new PortalContext();
			context.Site = site;
			return context;
		}
	}
}

namespace Microsoft.SharePoint.Portal.Topology
{
	public class PortalSite
	{
		internal Area HomeArea = new Area("");
	}

	public class PortalSiteCollection
	{
		private static Dictionary<Uri, PortalSite> _sites = new Dictionary<Uri, PortalSite>();

		public PortalSite this[Uri uri]
		{
			get
			{
				PortalSite site;
				if (!_sites.TryGetValue(uri, out site))
				{
					site = new PortalSite();
					_sites.Add(uri, site);
				}
				return site;
			}
		}
	}

	public class TopologyManager
	{
		public PortalSiteCollection PortalSites
		{
			get
			{
				return new PortalSiteCollection();
			}
		}
	}
}

namespace Microsoft.SharePoint.Portal.SiteData
{
	public enum SystemArea
	{
		HomeArea
	}

	public class Area
	{
		internal string Name;
		internal AreaCollection Parent;
		private AreaCollection _areas;

		internal Area(string name)
		{
			Name = name;
			ID = Guid.NewGuid();
			_areas = new AreaCollection();
		}

		public Guid ID { get; private set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public string WebUrl { get; internal set; }

		public AreaCollection Areas
		{
			get
			{
				return _areas;
			}
		}

		/// <summary>
		/// Commits a new area, so that it is found by name from then on.
		/// </summary>
		public void Update()
		{
			if (!Parent.Committed.Contains(this))
			{
				Parent.Committed.Add(this);
			}
		}

		internal Area Find(Guid id)
		{
			if (ID == id) return this;
			foreach (Area area in _areas.Committed)
			{
				Area found = area.Find(id);
				if (found != null) return found;
			}
			return null;
		}
	}

	public class AreaCollection
	{
		internal List<Area> Committed = new List<Area>();

		/// <summary>
		/// Null where there is no committed area of that name.
		/// </summary>
		public Area this[string name]
		{
			get
			{
				return Committed.Find(a => a.Name == name);
			}
		}

		public Area AddArea(string name)
		{
			Area area = new Area(name);
			area.Parent = this;
			area.WebUrl = "/" + name;
			return area;
		}

		public void RemoveArea(Guid id)
		{
			Committed.RemoveAll(a => a.ID == id);
		}
	}

	public class AreaManager
	{
		public static Guid GetSystemAreaGuid(PortalContext context, SystemArea area)
		{
			return context.Site.HomeArea.ID;
		}

		public static Area GetArea(PortalContext context, Guid id)
		{
			return context.Site.HomeArea.Find(id);
		}
	}
}
