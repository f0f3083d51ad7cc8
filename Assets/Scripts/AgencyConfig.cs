/*
 * Unity asset that keeps route and stop arrays, each null until its first add, then growing by one
 * element per add call.
 */
using UnityEngine;
using System;

public class AgencyConfig : ScriptableObject {

  [HideInInspector]
  public Route[] routes;
  
  [HideInInspector]
  public Stop[] stops;
  
  public AgencyConfig() {
    
  }
  
  public void AddRoute (Route route) {
    if (routes != null) {
      // Resize copies the elements into a new array one slot longer, so every add costs time
      // proportional to the current count.
      Array.Resize(ref routes, routes.Length + 1);
      routes[routes.Length - 1] = route;
    } else {
      routes = new Route[1] { route };
    }
  }
  
  public void AddStop (Stop stop) {
    if (stops != null) {
      Array.Resize(ref stops, stops.Length + 1);
      stops[stops.Length - 1] = stop;
    } else {
      stops = new Stop[1] { stop };
    }
  }
  
  public void Dispose () {
    UnityEngine.Object.Destroy(this);
  }
  
}
