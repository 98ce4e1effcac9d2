/*
 * Lists the menu pages and the weather kinds the game uses.
 */
using UnityEngine;
namespace Podkova {
 public enum Page { Home, Horse, Rider, Stable, Training, Events, Riding, Results, Settings, Models, Carriage }
 public enum WeatherKind { Clear, Cloudy, Rain, Fog }
}
