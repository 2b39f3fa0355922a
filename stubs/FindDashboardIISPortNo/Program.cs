// Stand-in for FindDashboardIISPortNo.exe, the product's port finder, which is not in this repository.
// Given a site name, it prints the port of that site's http binding, read through ServerManager
// (the stand-in in ../Microsoft.Web.Administration.cs, which reads IIS's applicationHost.config).
using System;
using System.Linq;
using Microsoft.Web.Administration;

namespace FindDashboardIISPortNo
{
    class Program
    {
        static void Main(string[] args)
        {
            using (ServerManager iisManager = new ServerManager())
            {
                Binding binding = iisManager.Sites.Where(site => site.Name == args.FirstOrDefault())
                    .SelectMany(site => site.Bindings).FirstOrDefault(siteBinding => siteBinding.Protocol == "http");
                if (binding != null)
                {
                    Console.WriteLine(binding.BindingInformation.Split(':')[1]);
                }
            }
        }
    }
}
