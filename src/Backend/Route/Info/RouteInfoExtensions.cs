/*
 * Gives route progress from a map of last positions keyed by route id: the stored distance over
 * Length, clamped to 0..1, or 0 when the id is absent.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.Backend.Route.Info
{
    public static class RouteInfoExtensions {

        public static float GetProgress(this RouteInfoData me, Dictionary<int, double> routeLastPositions)
        {
            
            return routeLastPositions.ContainsKey(me.Id) ? Mathf.Clamp01((float) (routeLastPositions[me.Id] / me.Length)) : 0;
        }
        
        
        
    }
}
