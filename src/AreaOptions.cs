/*
 * Groups the settings for an element whose type value is "AREA": one string option for the type,
 * then the same ten option fields repeated for each of three axes, X, Y and Z. The constructor
 * creates a new option object for every field, so none is null after construction. It sets a value
 * only on the type option, and every other option keeps the default of its own class.
 */
namespace editor
{
    public class AreaOptions
    {
        public ElementStringOption type;
        /// <summary>
        /// The X group runs from here through ccFineX, and the Y and Z groups repeat the same ten
        /// fields in the same order. Adding or removing a setting for one axis therefore needs
        /// matching changes in the other two groups and in the constructor.
        /// </summary>
        public ElementIntOption enableX;
        public ElementIntOption channelX;
        public ElementIntOption controlX;
        public ElementRangeOption rangeX;
        public ElementStringOption directionX;
        public ElementStringOption modeX;
        public ElementIntOption startValueX;
        public ElementIntOption demultiplierX;
        public ElementIntOption enableCC14BitsX;
        public ElementIntOption ccFineX;
        public ElementIntOption enableY;
        public ElementIntOption channelY;
        public ElementIntOption controlY;
        public ElementRangeOption rangeY;
        public ElementStringOption directionY;
        public ElementStringOption modeY;
        public ElementIntOption startValueY;
        public ElementIntOption demultiplierY;
        public ElementIntOption enableCC14BitsY;
        public ElementIntOption ccFineY;
        public ElementIntOption enableZ;
        public ElementIntOption channelZ;
        public ElementIntOption controlZ;
        public ElementRangeOption rangeZ;
        public ElementStringOption directionZ;
        public ElementStringOption modeZ;
        public ElementIntOption startValueZ;
        public ElementIntOption demultiplierZ;
        public ElementIntOption enableCC14BitsZ;
        public ElementIntOption ccFineZ;
        
       /// <summary>
       /// Each field gets its own instance, so no two axes share an option object, and editing one
       /// axis leaves the others untouched.
       /// </summary>
       public AreaOptions ()
        {
          type = new ElementStringOption();
          type.value = "AREA";
          enableX = new ElementIntOption();
          channelX = new ElementIntOption();
          controlX = new ElementIntOption();
          rangeX = new ElementRangeOption();
          directionX = new ElementStringOption();
          modeX = new ElementStringOption();
          startValueX = new ElementIntOption();
          demultiplierX = new ElementIntOption();
          enableCC14BitsX = new ElementIntOption();
          ccFineX = new ElementIntOption();
     
          // The Y block mirrors the X block field for field.
          enableY = new ElementIntOption();
          channelY = new ElementIntOption();
          controlY = new ElementIntOption();
          rangeY = new ElementRangeOption();
          directionY = new ElementStringOption();
          modeY = new ElementStringOption();
          startValueY = new ElementIntOption();
          demultiplierY = new ElementIntOption();
          enableCC14BitsY = new ElementIntOption();
          ccFineY = new ElementIntOption();

          // The Z block mirrors the X block field for field.
          enableZ = new ElementIntOption();
          channelZ = new ElementIntOption();
          controlZ = new ElementIntOption();
          rangeZ = new ElementRangeOption();
          directionZ = new ElementStringOption();
          modeZ = new ElementStringOption();
          startValueZ = new ElementIntOption();
          demultiplierZ = new ElementIntOption();
          enableCC14BitsZ = new ElementIntOption();
          ccFineZ = new ElementIntOption();
          
        }
    }
}
