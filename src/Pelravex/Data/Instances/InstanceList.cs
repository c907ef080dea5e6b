/*
 * Downloads a named list of views as JSON and turns each entry into an instance item with its
 * resources and ids.
 */
using System.Collections.Generic;
using Pelravex.Data.Resources;
using System.Net;
using Newtonsoft.Json;
using VelriTra.Pelravex.Data;

namespace Pelravex.Data.Instances
{
    public class InstanceList
    {
        private List<InstanceItem> _instances = new List<InstanceItem>();
       

        /// <summary>
        /// Protected, so outside code gets lists only through Load or a subclass.
        /// </summary>
        protected InstanceList()
        { 
        }

        static WebClient _web = new WebClient();
        public static InstanceList Load(string name)
        {
            InstanceList list = new InstanceList();
            // The test flag picks the test host, and the name fills the {0} placeholder to form
            // the list's file name.
            string url = PelravexSettings.Test ? @"http://static.test.webcams.example/instances/lists/{0}.json": @"http://static.webcams.example/instances/lists/{0}.json";
            url = string.Format(url, name);
            string instancesJ = _web.DownloadString(url);
            // Parsed dynamically: the JSON needs an instances array whose entries carry id,
            // resources, cam_id, customer_id and domain_id, and a missing member fails at run
            // time.
            dynamic dyn = JsonConvert.DeserializeObject(instancesJ);
            foreach(var instance in dyn.instances){
                ResourceList resources = new ResourceList(instance.resources);
                list._instances.Add(new DownloadedInstanceItem()
                {
                    Id = instance.id,
                    Resources = resources,
                    CamId = instance.cam_id,
                    CustomerId = instance.customer_id,
                    DomainId = instance.domain_id
                });
            }
            return list;
        }


        public IEnumerable<InstanceItem> Instances
        {
            get 
            {
                return _instances;
            }
        }
    }


}
