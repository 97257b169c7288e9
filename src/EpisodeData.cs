/*
 * Catalogue episode; AssetLoader stamps its index onto each listed artefact.
 */
using System;

[Serializable]
public class EpisodeData
{
    public string title;
    public ArtefactData[] artefacts;
}
