/*
 * Wraps a SharePoint portal at a given URL so callers can create, find and remove areas directly
 * under the portal's home area. The constructor resolves the portal context and the home area's
 * child collection at once, and wraps any failure in a single connection error. The HomeSubAreas
 * getter caches its result in a field. Areas are looked up through the collection's string
 * indexer, and the two-argument overloads check or delete each of the two names in turn.
 */
using Microsoft.SharePoint.Portal;
using Microsoft.SharePoint.Portal.Topology;
using Microsoft.SharePoint.Portal.SiteData;
using System;

namespace TrainingInstaller
{
	public class SPS
	{

		private string _siteUrl;
		private PortalContext _portalContext = null;
		private AreaCollection _homeSubAreas = null;

		public SPS(string siteUrl)
		{

			if (siteUrl == null || siteUrl.Trim().Length == 0)
			{
				throw new Exception("Site Url was not provided.");
			}

			_siteUrl = siteUrl;
            			
			try
			{
				// Order matters: HomeSubAreas reads _portalContext, so the context must be
				// assigned first.
				_portalContext = this.PortalContext;
				_homeSubAreas = this.HomeSubAreas;

				if (_portalContext == null)
				{
					throw new Exception("Portal Context is null.");
				}
			}
			catch (Exception e)
			{
				string newMessage = "Unable to connect to SharePoint server at '" + siteUrl + "'. ";
				newMessage += e.Message;
				throw new Exception(newMessage);
			}

		}

		public string CreateArea(string name, string title, string description)
		{
			AreaCollection subAreas = this.HomeSubAreas;

			Area area = subAreas.AddArea(name);
			area.Title = title;
			area.Description = description;
			area.Update();
			return area.WebUrl;
		}
		public string CreateArea(string name)
		{
			return CreateArea(name, name, "");
		}

		public void DeleteArea(string name, string title)
		{
			DeleteArea(name);
			DeleteArea(title);
		}
		public void DeleteArea(string name)
		{
			Area area = this.GetArea(name);
			if(area != null)
			{
				HomeSubAreas.RemoveArea(area.ID);
			}
		}

		public bool AreaExists(string name, string title)
		{
			if (AreaExists(name)) return true;
			if (AreaExists(title)) return true;
			return false;
		}
		public bool AreaExists(string name)
		{
			Area area = GetArea(name);
			if (area != null)
			{
				return true;
			}
			return false;
		}

		public Area GetArea(string name)
		{
			AreaCollection subAreas = this.HomeSubAreas;
			return subAreas[name];
		}

		public string SiteUrl
		{
			get
			{
				return _siteUrl;
			}
		}
		public PortalContext PortalContext
		{
			get
			{
				if (_portalContext != null) return _portalContext;

				TopologyManager tm = new TopologyManager();
				Uri uri = new Uri(_siteUrl);
				PortalSiteCollection ps = tm.PortalSites;
				return PortalApplication.GetContext(ps[uri]);
			}
		}
		public AreaCollection HomeSubAreas
		{
			get
			{
				if (_homeSubAreas != null) return _homeSubAreas;

				Guid homeArea = AreaManager.GetSystemAreaGuid(_portalContext, SystemArea.HomeArea);
				Area home = AreaManager.GetArea(_portalContext, homeArea);
				_homeSubAreas = home.Areas;
				return _homeSubAreas;
			}
		}
	}
}
