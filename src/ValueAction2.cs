internal delegate void ValueAction2();
