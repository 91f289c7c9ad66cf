/*
 * String storage addressed by keys under Dir. It loads, saves and deletes entries, deletes
 * everything under a key, lists sub-keys and moves errors aside. FindNewKey turns integer
 * candidates into keys through the given function.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Storage
{
    public interface IStorageManager 
    {
        string Dir { get; }
    
        string LoadString(string key);
        
        void SaveString(string key, string str);
   
        void MoveError(string key);

        void Delete(string key);
        
        void DeleteAll(string key);
   
        int FindNewKey(Func<int, string> format);
   
        IEnumerable<string> GetSubKeys(string key, bool searchLeaves = true);
    }
}
