using System;
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.UI.Spectator.SplitsResults
{
    /// <summary>
    /// One row of the split results list: a user's result at a split with the colour they ride in
    /// and whether they are the followed rider. Position may be renumbered for a filtered list.
    /// </summary>
    public class ResultWrapper
    {
        public int UserId;
        public int Position;
        public TimeSpan Time;
        public string UserAvatarUrl;
        public UserGender Gender;
        public string NameShort;
        public string NameLong;
        public string TeamName;
        public string CountryCode;
        public Color UserColor;
        public bool IsFollowed;
    }
}
