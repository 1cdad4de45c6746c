/*
 * State-held list of magnum projects with lookups by development id. After load,
 * MagnumDevelopmentSystem is given the collection to set up project records.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
/// <summary>
/// magnum projects in the state
/// </summary>
[RegisterInState]
public class MagnumProjects : IAfterLoad, IWrapTypeOnSave
{
    [Save] public List<MagnumProject> Values = new List<MagnumProject>( );

    public void OnAfterLoad() 
    {
        MagnumDevelopmentSystem.InjectProjectRecords(this);
    }
        
    public MagnumProject Get( string devId )
    {
        foreach ( var magnumProject in Values )
        {
            if ( magnumProject.DevelopId.Equals( devId ) ) return magnumProject;
        }
        
        return null;
    }

    /// <summary>
    /// Returns the first project with that id only if it has at least one modification; otherwise
    /// it returns null.
    /// </summary>
    public MagnumProject GetWithModifications( string devId )
    {
        foreach ( var magnumProject in Values )
        {
            if ( magnumProject.DevelopId.Equals( devId ) && magnumProject.ModificationsCount > 0 ) return magnumProject;
        }
        
        return null;
    }
    
}
}
