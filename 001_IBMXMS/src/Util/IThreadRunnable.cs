namespace IBM.XMS.Util {
    /** This is a Runnable type of interface that we provide
     *  only because there are two Thread types in C#, one that is a delegate and another 
     * that only receives a runnable type to do its work. 
     * 
     */

    /** NB: THis interface need NOT be made public for deliverables
     * 
     */
    internal interface IThreadRunnable {

        /** Execute the current Work.
         */
        void Run();
    }
}
