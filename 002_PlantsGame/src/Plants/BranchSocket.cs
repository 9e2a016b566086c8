using System.Collections.Generic;
using UnityEngine;


namespace PlantsGame.Plants
{
    public class BranchSocket : MonoBehaviour
    {

        // The list of branches that can possibly be attached to this node.
        public List<BranchTemplate> BranchOptions;

        private BranchTemplate _parentTemplate;

        /// <summary>
        /// Finds the nearest BranchTemplate on this object or a parent and caches it. A missing or
        /// destroyed template is looked up again on the next access.
        /// </summary>
        private BranchTemplate ParentTemplate =>
            _parentTemplate ? _parentTemplate : _parentTemplate = GetComponentInParent<BranchTemplate>();

    }
}
