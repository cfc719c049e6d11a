/*
 * Builds a path to a target relative to the directory of a base path, after making both absolute.
 * Directory segments shared at the start are skipped using case-insensitive comparison. Each
 * remaining base segment becomes a parent step, and the rest of the target is appended.
 */
using System ;
using System.Text ;
using System.IO ;

namespace Boost.Engine.IO
{
    public static class PathEx
    {
        public static readonly char[] DirectorySeparatorChars = { Path.DirectorySeparatorChar , Path.AltDirectorySeparatorChar } ;

        /// <summary>
        /// The base names a file: its last segment is dropped, so a directory given without a
        /// trailing separator resolves to its parent.
        /// </summary>
        public static string RelativePathTo ( string basePath , string targetPath )
        {
            // The trailing separator makes every base directory segment end in a separator, so
            // each pass of the loop sees one. A root directory already ends in one.
            basePath = Path.GetDirectoryName( Path.GetFullPath( basePath ) ).TrimEnd( DirectorySeparatorChars ) + Path.DirectorySeparatorChar ;
            targetPath = Path.GetFullPath( targetPath ) ;

            string rootA = Path.GetPathRoot( basePath ) ;
            string rootB = Path.GetPathRoot( targetPath ) ;

            // Paths on different roots have no relative form, so the absolute target comes back
            // unchanged.
            if ( !( rootA.Equals( rootB , StringComparison.OrdinalIgnoreCase ) ) )
            {
                return targetPath ;
            }

            int index = rootA.Length ;

            while ( index < basePath.Length )
            {
                int sa = basePath.IndexOfAny( DirectorySeparatorChars , index ) ;
                int sb = targetPath.IndexOfAny( DirectorySeparatorChars , index ) ;

                // The base always has a separator ahead, but the target may have none (-1) or end
                // its segment elsewhere; either way the shared prefix ends.
                if ( sa != sb )
                {
                    break ;
                }

                string da = basePath.Substring( index , sa - index ) ;
                string db = targetPath.Substring( index , sb - index ) ;

                if ( !( da.Equals( db , StringComparison.OrdinalIgnoreCase ) ) )
                {
                    break ;
                }

                index = sa + 1 ;
            }

            string suffix = targetPath.Substring( index ) ;
            StringBuilder relativePath = new StringBuilder() ;

            // Adds one parent step per unmatched base segment. With base C:\a\b\f.txt and target
            // C:\a\c\d.txt, the loop matches a and stops at b, giving ..\c\d.txt.
            while ( index < basePath.Length )
            {
                relativePath.Append( ".." ) ;
                relativePath.Append( Path.DirectorySeparatorChar ) ;
                index = basePath.IndexOfAny( DirectorySeparatorChars , index ) + 1 ;
            }

            relativePath.Append( suffix ) ;

            return relativePath.ToString() ;
        }
    }
}
