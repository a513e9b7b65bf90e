namespace IBM.XMS.Formats.JMF
{
    // Creates and decodes encapsulations for one part model
    public interface JMFEncapsulationManager
    {
        JMFEncapsulation GetEncapsulation(JMFPart part, JMFMessage message);

        /// <summary>
        /// Reverses Encapsulate for bytes of this manager's model.
        /// </summary>
        JMFEncapsulation Deencapsulate(byte[] frame, int offset, int length, JMFMessage message);
    }
}
