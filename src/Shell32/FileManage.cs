/*
 * Declares minimal Shell32 COM interfaces Folder and FolderItem. Each carries the shell's
 * interface GUID and declares only the members listed, each after a gap for the five slots before
 * it, so they bind to shell objects through type equivalence without a separate interop assembly.
 */
namespace Shell32
{
    [System.Runtime.InteropServices.ComImport,
	System.Runtime.InteropServices.Guid("BBCBDE60-C3FF-11CE-8350-444553540000"),
	System.Reflection.DefaultMember("Title"), System.Runtime.InteropServices.TypeIdentifier]
    public interface Folder
	{
	    void _VtblGap1_5();
	    /// <summary>
	    /// The dispatch id must match the shell's ParseName, which returns the item for a name
	    /// within this folder as an interface.
	    /// </summary>
	    [System.Runtime.InteropServices.DispId(1610743813)]
	    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
	    FolderItem ParseName([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bName);
	}

    [System.Runtime.InteropServices.ComImport,
	System.Runtime.InteropServices.Guid("FAC32C80-CBE4-11CE-8350-444553540000"),
	System.Reflection.DefaultMember("Name"), System.Runtime.InteropServices.TypeIdentifier]
    public interface FolderItem
	{
	    void _VtblGap1_5();
	    object GetLink
	    {
		    [System.Runtime.InteropServices.DispId(1610743813)]
		    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
		    get;
	    }
    }
}
