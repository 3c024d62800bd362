using System;
using TheStrive.DataClasses;
using TheStrive.DataClasses.TraitSystem;
using UnityEngine;
using Random = UnityEngine.Random;

namespace TheStrive.Helper {
    public static class ResourceManager {
        private static CharacterDetails _loadedCharacterDetails = null;
        public static CharacterDetails LoadCharacterDetails() {
            // loaded once and cached; the quit hook is registered only on that first load, and
            // returning true lets the quit go ahead
            if (_loadedCharacterDetails == null) {
                _loadedCharacterDetails = Resources.Load<CharacterDetails>("CharacterDetails");
                Application.wantsToQuit += () => {
                    Resources.UnloadAsset(_loadedCharacterDetails);
                    _loadedCharacterDetails = null;
                    return true;
                };
            }
            
            return _loadedCharacterDetails;
        }
        
        public static string LoadRandomName() {
            // the asset is loaded on every call; a final line break leaves no empty entry, and
            // each line is trimmed so Windows line endings leave no trailing '\r'
            string[] names = Resources.Load<TextAsset>("Names").text.Trim().Split('\n');
            return names[Random.Range(0, names.Length)].Trim('\n', '\r', ' ');
        }
    }
}
